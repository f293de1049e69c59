/*
 * Uppercase outcome codes for importing an OpenSpec change: imported, already linked, not found,
 * not importable, or failed.
 */
namespace CalsaBex.Application.Contracts.Dto;

public static class ImportOpenSpecChangeStatus
{
    public const string Imported = "IMPORTED";
    public const string AlreadyLinked = "ALREADY_LINKED";
    public const string NotFound = "NOT_FOUND";
    public const string NotImportable = "NOT_IMPORTABLE";
    public const string Failed = "FAILED";
}
