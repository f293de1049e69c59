namespace CalsaBex.Application.MonoSpecs;

/// <summary>
/// One flattened metadata value: a dotted key path, the value as text and its kind (one of
/// MonoSpecsMetadataValueKinds).
/// </summary>
public sealed class MonoSpecsMetadataEntry
{
    public string Key { get; set; } = string.Empty;
    public string? Value { get; set; }
    public string ValueKind { get; set; } = MonoSpecsMetadataValueKinds.String;
}

/// <summary>
/// A problem with the entry at Index; RelatedIndex names the earlier entry it clashes with.
/// </summary>
public sealed record MonoSpecsMetadataIssue(
    int Index,
    MonoSpecsMetadataField Field,
    MonoSpecsMetadataIssueKind Kind,
    int? RelatedIndex = null);

/// <summary>
/// Display settings of one repository; null flags were not set in the file.
/// </summary>
public sealed class MonoSpecsRepositoryUiConfig
{
    [YamlDotNet.Serialization.YamlMember(Alias = "collapse_to_more")]
    public bool? CollapseToMore { get; set; }
}
