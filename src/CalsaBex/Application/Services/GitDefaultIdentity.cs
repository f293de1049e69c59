using TallaTia.Libs.Git;

namespace CalsaBex.Application.Services;

/// <summary>
/// The detected default Git identity, used to seed the Git settings profile list.
/// </summary>
public sealed record GitDefaultIdentity(string? Name, string? Email);
