/*
 * Unit tests for the SignalR message and subscription services and for the voice protocol's binary
 * encoding and decoding. The SignalR tests replace hub interfaces with HubFake, a DispatchProxy
 * that records every Task-returning call into a shared list, so the order and arguments of client
 * sends and group changes can be asserted. The protocol tests encode an audio segment and read its
 * header and payload back, or hand-build frames with the Frame helper and decode them. A last test
 * checks that client configuration validation names the missing credential.
 */
using System.Buffers.Binary;
using System.Reflection;
using System.Security.Claims;
using System.Text;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.SignalR;
using CalsaBex.SignalR.Hubs;
using CalsaBex.Web.DoubaoVoice.SDK.Protocol;
using CalsaBex.Web.DoubaoVoice.WebProxy.Handlers;
using CalsaBex.Web.DoubaoVoice.WebProxy.Models;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CalsaBex.Tests;

public class WebTests
{
    [Fact]
    public async Task Hero_status_bar_entry_is_broadcast_with_wire_event_type_and_parsed_payload()
    {
        var calls = new List<(string Method, object? Arg)>();
        // Property and indexer calls on the fake return further proxies sharing the same list, so
        // any client call reached through the hub context ends up in calls.
        var hub = HubFake.Create<IHubContext<MessageHub, IMessageClient>>(calls);
        var service = new MessageService(hub, NullLogger<MessageService>.Instance, null!);

        await service.SendHeroStatusBarHistoryUpdatedAsync(new HeroStatusBarHistoryRecord
        {
            HistoryKey = "h-1",
            HeroId = "hero-1",
            EventType = HeroHistoryEventType.LevelUp,
            SourceCategory = "session",
            Summary = "Level up",
            PayloadJson = "{\"level\":3}"
        });

        // Exactly one client method must have been invoked.
        var (method, arg) = Assert.Single(calls);
        Assert.Equal(nameof(IMessageClient.HeroStatusBarHistoryUpdated), method);
        var dto = Assert.IsType<HeroStatusBarHistoryUpdatedDto>(arg);
        Assert.Equal(HeroHistoryEventType.LevelUp.ToWireName(), dto.EventType);
        // PayloadJson is delivered as parsed JSON, not as a raw string.
        Assert.Equal(3, dto.Payload!.Value.GetProperty("level").GetInt32());
    }

    [Fact]
    public async Task Unsubscribe_leaves_the_session_group_and_confirms_to_the_caller()
    {
        var calls = new List<(string Method, object? Arg)>();
        var sessionId = SessionId.New();
        var service = new SubscriptionDomainService(
            null!, NullLogger<SubscriptionDomainService>.Instance, null!,
            new FakeCallerContext("conn-1"),
            HubFake.Create<IHubClients<IMessageClient>>(calls),
            HubFake.Create<IGroupManager>(calls),
            null!);

        // The mode "LIVE-ONLY" is expected back normalised to lower case.
        var response = await service.UnsubscribeFromSessionAsync(sessionId, "r-1", "LIVE-ONLY", DateTime.UtcNow);

        Assert.Equal("live-only", response.Mode);
        // The connection must leave the session group before the caller gets its confirmation.
        Assert.Equal(
            [nameof(IGroupManager.RemoveFromGroupAsync), nameof(IMessageClient.UnsubscriptionConfirmed)],
            calls.Select(call => call.Method));
        // For group-manager calls HubFake records the second argument, which is the group name.
        Assert.Equal(SignalRDtoBase.GetSessionGroupName(sessionId), calls[0].Arg);
    }

    [Fact]
    public void Last_audio_segment_carries_a_negative_sequence_and_its_gzip_wav_size()
    {
        var pcm = new byte[3200];

        // 3200 bytes of zeroed PCM encoded as the last segment with sequence 7.
        var message = PayloadEncoder.EncodeAudioSegment(pcm, 7, isLastSegment: true);

        // Decode also returns the offset at which the header ends and the sequence field begins.
        var header = ProtocolHeader.Decode(message, out var offset);
        Assert.Equal(ProtocolHeader.AudioOnlyRequest, header.MessageType);
        Assert.True(header.IsLastPackage);
        // A last segment carries its sequence negated, so 7 is sent as -7.
        Assert.Equal(-7, BinaryPrimitives.ReadInt32BigEndian(message.AsSpan(offset)));
        // The four bytes after the sequence hold the length of the compressed payload.
        var size = BinaryPrimitives.ReadInt32BigEndian(message.AsSpan(offset + 4));
        var wav = GzipCompressor.Decompress(message.AsSpan(offset + 8, size));
        // The decompressed WAV is a 44-byte header plus the PCM, so 44 + 3200 = 3244 bytes.
        Assert.Equal(44 + pcm.Length, wav.Length);
        Assert.Equal("RIFF", Encoding.ASCII.GetString(wav, 0, 4));
    }

    [Fact]
    public void Final_server_response_becomes_a_final_result_and_an_error_frame_keeps_code_and_message()
    {
        var json = "{\"audio_info\":{\"duration\":1200},\"result\":{\"text\":\"hello\",\"utterances\":[{\"text\":\"hello\",\"definite\":true,\"start_time\":0,\"end_time\":900}]}}";
        // A frame with negative sequence -3 and a gzip-compressed JSON body is expected to decode
        // as the final response.
        var final = ResponseDecoder.Decode(Frame(0x93, 0x11, -3, GzipCompressor.Compress(json)));
        // For the error frame, the sequence slot carries the error code and the body is a plain
        // UTF-8 message.
        var error = ResponseDecoder.Decode(Frame(0xF0, 0x10, 45000081, Encoding.UTF8.GetBytes("quota exceeded")));

        var result = DoubaoWebSocketHandler.ToRecognitionResult(final);

        Assert.True(result.IsFinal);
        Assert.Equal("hello", result.Text);
        Assert.Equal(1200, result.Duration);
        Assert.Equal(900, Assert.Single(result.Utterances).EndTime);
        Assert.True(error.IsError);
        Assert.Equal(45000081, error.ErrorCode);
        Assert.Equal("quota exceeded", error.ErrorMessage);
    }

    [Fact]
    public void Client_config_without_credentials_is_refused()
    {
        var config = new ClientConfigDto { AppId = "app", ResourceId = "volc.bigasr" };

        // AppId and ResourceId are set but AccessToken is not, so Validate must throw with that
        // parameter name.
        var exception = Assert.Throws<ArgumentException>(config.Validate);

        Assert.Equal(nameof(ClientConfigDto.AccessToken), exception.ParamName);
    }

    /// <summary>
    /// Builds a 12-byte header followed by the payload: byte 0 fixed, bytes 1 and 2 taken from the
    /// arguments, byte 3 zero, bytes 4–7 the big-endian sequence or code and bytes 8–11 the payload
    /// length; a 5-byte payload gives a 17-byte frame.
    /// </summary>
    private static byte[] Frame(byte typeAndFlags, byte serializationAndCompression, int sequenceOrCode, byte[] payload)
    {
        var message = new byte[12 + payload.Length];
        message[0] = 0x11;
        message[1] = typeAndFlags;
        message[2] = serializationAndCompression;
        BinaryPrimitives.WriteInt32BigEndian(message.AsSpan(4), sequenceOrCode);
        BinaryPrimitives.WriteInt32BigEndian(message.AsSpan(8), payload.Length);
        payload.CopyTo(message, 12);
        return message;
    }

    /// <summary>
    /// Hub context, clients and group manager that record every client call and group change.
    /// </summary>
    public class HubFake : DispatchProxy
    {
        /// <summary>
        /// Assigned after construction because DispatchProxy creates the instance itself through a
        /// parameterless constructor.
        /// </summary>
        private List<(string Method, object? Arg)> _calls = null!;

        public static T Create<T>(List<(string Method, object? Arg)> calls) where T : class
        {
            var proxy = Create<T, HubFake>();
            ((HubFake)(object)proxy)._calls = calls;
            return proxy;
        }

        /// <summary>
        /// Task-returning methods are recorded and completed at once; any other member, such as
        /// Clients or Group(name), returns a fresh proxy of its return type so that chained access
        /// reaches a recorded call.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            var returnType = method!.ReturnType;
            if (returnType == typeof(Task))
            {
                // IGroupManager methods take the connection id first, so the second argument is
                // stored; other calls store their first argument, or null when there is none.
                var arg = method.DeclaringType == typeof(IGroupManager) ? args![1] : args?.FirstOrDefault();
                _calls.Add((method.Name, arg));
                return Task.CompletedTask;
            }

            // Create is generic, and the return type is only known at run time, so it is invoked
            // through reflection.
            return typeof(HubFake).GetMethod(nameof(Create))!.MakeGenericMethod(returnType).Invoke(null, [_calls]);
        }
    }

    /// <summary>
    /// Supplies only a connection id; the user members are null and the remaining members are empty
    /// or inert.
    /// </summary>
    private sealed class FakeCallerContext(string connectionId) : HubCallerContext
    {
        public override string ConnectionId => connectionId;
        public override string? UserIdentifier => null;
        public override ClaimsPrincipal? User => null;
        public override IDictionary<object, object?> Items { get; } = new Dictionary<object, object?>();
        public override IFeatureCollection Features { get; } = new FeatureCollection();
        public override CancellationToken ConnectionAborted => CancellationToken.None;
        public override void Abort() { }
    }
}
