/*
 * Holds one session message as an audited entity: its session, type, provider and model, a raw
 * string and an ordered list of content blocks that callers append to. Structured metadata is
 * stored only as a JSON string. Every read deserializes it into a new dictionary, so changing the
 * dictionary returned by StructuredMetadata never touches the stored JSON. Every write of one key
 * reads the whole object, changes it and serializes it again.
 */
using System.Text.Json;
using CalsaBex.Models;
using Volo.Abp.Domain.Entities.Auditing;

namespace CalsaBex.DomainServices
{
    /// <summary>
    /// 会话消息：一条来自用户、助手、工具或系统的消息，内容由有序的内容块组成。
    /// </summary>
    public class SessionMessage : AuditedEntity<Guid>
    {
        /// <summary>
        /// Web defaults are used for both reading and writing so that a round trip keeps the same
        /// shape; under these defaults, property names of object values are camel-cased.
        /// </summary>
        private static readonly JsonSerializerOptions MetadataSerializerOptions = new(JsonSerializerDefaults.Web);

        public SessionId SessionId { get; private set; }

        public MessageType Type { get; private set; }

        public MessageMode Mode { get; set; }

        public bool IsResultMessage { get; set; }

        public DateTime Timestamp { get; set; } = DateTime.UtcNow;

        public string Model { get; set; } = string.Empty;

        public string Provider { get; set; } = string.Empty;

        public string Raw { get; set; } = string.Empty;

        public string? StructuredMetadataJson { get; set; }

        public List<MessageContentBlock> ContentBlocks { get; set; } = [];

        protected SessionMessage()
        {
        }

        public SessionMessage(Guid id, SessionId sessionId, MessageType type, string? providerId = null, string? model = null)
            : base(id)
        {
            SessionId = sessionId;
            Type = type;
            // A null provider or model becomes an empty string, so neither property is null after
            // this constructor runs.
            Provider = providerId ?? string.Empty;
            Model = model ?? string.Empty;
        }

        public void AddContentBlock(MessageContentBlock block)
        {
            // Appends to the end, so blocks keep the order they were added in; nulls and
            // duplicates are not rejected.
            ContentBlocks.Add(block);
        }

        public void AddContentBlocks(IEnumerable<MessageContentBlock> blocks)
        {
            ContentBlocks.AddRange(blocks);
        }
        /// <summary>
        /// The structured metadata as a dictionary read from <see cref="StructuredMetadataJson"/>;
        /// values come back as JSON elements. Missing or malformed JSON reads as empty.
        /// </summary>
        public IDictionary<string, object?> StructuredMetadata => ReadStructuredMetadata();

        /// <summary>
        /// Sets one key of the structured metadata, keeping the other keys.
        /// </summary>
        public void SetStructuredMetadata(string key, object? value)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(key);
            // Reading first is what keeps the other keys. If the stored JSON is malformed, it
            // reads as empty, so setting one key then drops everything that was there.
            var metadata = ReadStructuredMetadata();
            // The indexer adds or overwrites the key; a null value is kept as a JSON null and does
            // not remove the key.
            metadata[key] = value;
            StructuredMetadataJson = JsonSerializer.Serialize(metadata, MetadataSerializerOptions);
        }

        private Dictionary<string, object?> ReadStructuredMetadata()
        {
            if (string.IsNullOrWhiteSpace(StructuredMetadataJson))
            {
                return new Dictionary<string, object?>(StringComparer.Ordinal);
            }

            try
            {
                // The fallback covers the literal JSON text null, which deserializes to a null
                // dictionary.
                return JsonSerializer.Deserialize<Dictionary<string, object?>>(StructuredMetadataJson, MetadataSerializerOptions)
                    ?? new Dictionary<string, object?>(StringComparer.Ordinal);
            }
            catch (JsonException)
            {
                // Only JsonException is caught; a top-level array or number raises it too and
                // reads as empty.
                return new Dictionary<string, object?>(StringComparer.Ordinal);
            }
        }
    }
}
