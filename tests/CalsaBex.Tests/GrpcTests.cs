using System.Reflection;
using CalsaBex.HttpApi.GrpcContracts.Config.V1;
using CalsaBex.HttpApi.GrpcContracts.Session.V1;
using CalsaBex.Web.GrpcServices;
using Google.Protobuf;
using Google.Protobuf.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Xunit;

namespace CalsaBex.Tests;

public class GrpcTests
{
    [Fact]
    public void Message_round_trips_through_its_descriptor()
    {
        var request = new GetSessionMessagesRequest { SessionId = "s-1", PageSize = 25 };

        var parsed = (GetSessionMessagesRequest)GetSessionMessagesRequest.Descriptor.Parser.ParseFrom(request.ToByteArray());

        Assert.Equal(request, parsed);
        Assert.True(parsed.HasPageSize);
        Assert.False(parsed.HasPage);
        Assert.Equal("s-1", GetSessionMessagesRequest.Descriptor.FindFieldByName("session_id").Accessor.GetValue(parsed));
    }

    [Fact]
    public void Every_contract_descriptor_binds_to_its_message_class()
    {
        var files = typeof(SessionsReflection).Assembly.GetTypes()
            .Where(t => t.Namespace?.StartsWith("CalsaBex.HttpApi.GrpcContracts", StringComparison.Ordinal) == true && t.Name.EndsWith("Reflection", StringComparison.Ordinal))
            .Select(t => (FileDescriptor)t.GetProperty("Descriptor", BindingFlags.Public | BindingFlags.Static)!.GetValue(null)!)
            .ToList();

        Assert.Contains(files, f => f.Services.Count > 0);
        foreach (var message in files.SelectMany(f => f.MessageTypes).SelectMany(Flatten))
        {
            Assert.NotNull(message.ClrType);
            var own = (MessageDescriptor)message.ClrType.GetProperty("Descriptor", BindingFlags.Public | BindingFlags.Static)!.GetValue(null)!;
            Assert.Same(message, own);
        }

        // Map fields add nested entry descriptors that have no class of their own.
        static IEnumerable<MessageDescriptor> Flatten(MessageDescriptor m) =>
            m.GetOptions()?.MapEntry == true ? [] : m.NestedTypes.SelectMany(Flatten).Prepend(m);
    }

    [Fact]
    public void Mapper_reads_an_offsetless_timestamp_as_utc_only_when_repairing()
    {
        var mapper = new GrpcMessageMapper(Options.Create(new JsonOptions()));

        var message = mapper.ToMessage<OmniRouteModelCatalogStatusDto>(new { lastAttemptedAtUtc = "2024-01-02T03:04:05", isStale = true });

        Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc), message.LastAttemptedAtUtc.ToDateTime());
        Assert.True(message.IsStale);
        Assert.ThrowsAny<Exception>(() => mapper.ToMessageFromJson<OmniRouteModelCatalogStatusDto>("{\"lastAttemptedAtUtc\":\"2024-01-02T03:04:05\"}"));
    }
}
