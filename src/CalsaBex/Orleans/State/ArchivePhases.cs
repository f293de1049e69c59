/*
 * Six lowercase string constants naming archive phases; the string values are what get compared,
 * not the member names.
 */
namespace CalsaBex.Orleans.State;

public static class ArchivePhases
{
    public const string Collecting = "collecting";
    public const string Generating = "generating";
    public const string Committing = "committing";
    public const string Deleting = "deleting";
    public const string Completed = "completed";
    public const string Failed = "failed";
}
