namespace CalsaBex.Application.Services;

/// <summary>
/// The entry as stored after an upsert, and whether the upsert created it.
/// </summary>
public sealed record VaultRegistryUpsertResult(VaultRegistryEntry Entry, bool Created);
