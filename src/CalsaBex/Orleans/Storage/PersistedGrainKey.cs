using Orleans.Runtime;

namespace CalsaBex.Orleans.Storage;

/// <summary>
/// Represents a persisted Orleans grain state key tuple.
/// </summary>
/// <param name="GrainId">The grain identifier.</param>
/// <param name="GrainType">The persisted grain state type name.</param>
public sealed record PersistedGrainKey(GrainId GrainId, string GrainType);
