namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// The Quavazo public pool as the debug panel sees it, with the range a debug write may set.
/// </summary>
public sealed class QuavazoDebugStateDto
{
    public bool Enabled { get; set; }
    public long PublicBalance { get; set; }
    public long TotalBalance { get; set; }
    public long MinimumAllowedBalance { get; set; }
    public long MaximumAllowedBalance { get; set; }
    public DateTimeOffset UpdatedAtUtc { get; set; }
}
