using System.Text.Json.Nodes;
using Google.Protobuf;
using Microsoft.Extensions.Logging;

namespace CalsaBex.Web.GrpcServices;

public sealed partial class GrpcMessageMapper
{
    /// <summary>
    /// Parses DTO JSON into a message after repairing what protobuf JSON rejects (offset-less
    /// timestamps, null map values); the repairs made are logged.
    /// </summary>
    private TMessage ParseRepairing<TMessage>(string json)
        where TMessage : IMessage<TMessage>, new()
    {
        if (JsonNode.Parse(json) is not JsonObject root)
        {
            return Parser.Parse<TMessage>(json);
        }

        var repairs = new RepairLog();
        RepairObject(root, new TMessage().Descriptor, string.Empty, repairs);
        if (repairs.Anomalies.Count > 0 || repairs.NullMapEntries.Count > 0)
        {
            _logger.LogWarning(
                "Repaired {MessageType} before parsing: anomalies [{Anomalies}], null map entries dropped [{NullMapEntries}]",
                typeof(TMessage).Name, Summarize(repairs.Anomalies), Summarize(repairs.NullMapEntries));
        }

        return Parser.Parse<TMessage>(root.ToJsonString());
    }
}
