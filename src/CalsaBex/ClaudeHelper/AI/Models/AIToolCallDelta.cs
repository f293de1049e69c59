/*
 * Immutable record carrying one tool call's fields, all nullable except Index, so an instance
 * holds only the values set when it was created; unset members stay null and changes need a `with`
 * copy.
 */
using System;

namespace CalsaBex.ClaudeHelper.AI.Models
{
    public record AIToolCallDelta
    {
        public string? Id { get; init; }
        /// <summary>
        /// The only non-nullable member; left unset it is 0.
        /// </summary>
        public int Index { get; init; }
        public string? Name { get; init; }
        public string? Arguments { get; init; }
        public AIToolCallLifecycleStatus? Status { get; init; }
        public string? ArgumentSummary { get; init; }
        public string? ResultSummary { get; init; }
        public string? ErrorSummary { get; init; }
        public AIToolPayload? ResultPayload { get; init; }
        public AIToolPayload? ErrorPayload { get; init; }
        public DateTimeOffset? Timestamp { get; init; }
        public string? Kind { get; init; }
        public string? Server { get; init; }
        public string? RawName { get; init; }
    }
}
