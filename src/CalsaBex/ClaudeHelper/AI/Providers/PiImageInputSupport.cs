/*
 * Three pinned values, 0 to 2, classify image input as accepted, text-only or unknown.
 */
namespace CalsaBex.ClaudeHelper.AI.Providers;

public enum PiImageInputSupport
{
    Accepts = 0,
    TextOnly = 1,
    Unknown = 2
}
