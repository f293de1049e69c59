/*
 * Image input status with pinned values 0 to 2: supported, unsupported, unknown.
 */
namespace CalsaBex.ClaudeHelper.AI.Providers;

public enum DshImageInputStatus
{
    Supported = 0,
    Unsupported = 1,
    Unknown = 2
}
