namespace CalsaBex.ClaudeHelper.Prompts;

/// <summary>
/// Which half of a metadata/template pair is missing.
/// </summary>
internal enum BrokenLinkType
{
    MissingTemplate,
    MissingMetadata,
}
