/*
 * State of a Magpie selection: none made, not yet verified, available, or no longer available.
 */
namespace CalsaBex.Application.Contracts.Dto;

public static class MagpieSelectionStates
{
    public const string None = "none";
    public const string Unverified = "unverified";
    public const string Available = "available";
    public const string NoLongerAvailable = "no-longer-available";
}
