/*
 * Error codes for managing a MonoSpecs project configuration, each an uppercase string with the
 * MONOSPECS_ prefix, covering a missing project, invalid or legacy configuration, repository
 * problems and metadata key or value problems.
 */
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

public static class MonoSpecsManagementErrorCodes
{
    /// <summary>
    /// The constant is named NotMonoSpecsProject but its value is MONOSPECS_NOT_FOUND; match on the
    /// value.
    /// </summary>
    public const string NotMonoSpecsProject = "MONOSPECS_NOT_FOUND";
    public const string InvalidConfiguration = "MONOSPECS_INVALID_CONFIGURATION";
    /// <summary>
    /// The value ends in REQUIRED_FIELD, not MISSING_REQUIRED_FIELD as the name suggests.
    /// </summary>
    public const string MissingRequiredField = "MONOSPECS_REQUIRED_FIELD";
    public const string DuplicateRepositoryPath = "MONOSPECS_DUPLICATE_REPOSITORY_PATH";
    public const string InvalidRepositoryUrl = "MONOSPECS_INVALID_REPOSITORY_URL";
    public const string InvalidIcon = "MONOSPECS_INVALID_ICON";
    public const string UnsupportedLegacyWorkspaceConfig = "MONOSPECS_UNSUPPORTED_LEGACY_WORKSPACE_CONFIG";
    /// <summary>
    /// The five metadata codes split key problems (required, duplicate, invalid, conflict) from an
    /// invalid value.
    /// </summary>
    public const string MetadataKeyRequired = "MONOSPECS_METADATA_KEY_REQUIRED";
    public const string MetadataKeyDuplicate = "MONOSPECS_METADATA_KEY_DUPLICATE";
    public const string MetadataKeyInvalid = "MONOSPECS_METADATA_KEY_INVALID";
    public const string MetadataKeyConflict = "MONOSPECS_METADATA_KEY_CONFLICT";
    public const string MetadataValueInvalid = "MONOSPECS_METADATA_VALUE_INVALID";
    public const string RepositoryNotConfigured = "MONOSPECS_REPOSITORY_NOT_CONFIGURED";
    public const string RepositoryPathNotAllowed = "MONOSPECS_REPOSITORY_PATH_NOT_ALLOWED";
}
