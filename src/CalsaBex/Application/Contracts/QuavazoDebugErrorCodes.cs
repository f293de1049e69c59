namespace CalsaBex.Application.Contracts;

/// <summary>
/// Single-purpose client-visible error codes for the quavazo debug set flow.
/// </summary>
public static class QuavazoDebugErrorCodes
{
    /// <summary>
    /// These codes are part of the client contract, so renaming one breaks any client that matches
    /// on its string.
    /// </summary>
    public const string InvalidHero = "QUAVAZO_DEBUG_INVALID_HERO";
    public const string DuplicateHero = "QUAVAZO_DEBUG_DUPLICATE_HERO";
    public const string BalanceOutOfRange = "QUAVAZO_DEBUG_BALANCE_OUT_OF_RANGE";
    public const string UnsupportedScope = "QUAVAZO_DEBUG_UNSUPPORTED_SCOPE";
}
