/*
 * Declares the two metadata fields and five issue kinds, four about the key and one about the
 * value, plus lowercase value-kind names.
 */
namespace CalsaBex.Application.MonoSpecs;

public enum MonoSpecsMetadataField
{
    Key,
    Value
}

public enum MonoSpecsMetadataIssueKind
{
    KeyRequired,
    KeyInvalid,
    KeyDuplicate,
    KeyConflict,
    ValueInvalid
}

public static class MonoSpecsMetadataValueKinds
{
    public const string String = "string";
    public const string Boolean = "boolean";
    public const string Number = "number";
    public const string Raw = "raw";
}
