/*
 * Validates proposal names in two stages: a format check first, then one uniqueness check.
 * ValidateNameAsync checks uniqueness against openspec/changes and its archive folder on disk,
 * while ValidateNameForSessionAsync checks it against sessions in the database; neither method
 * runs both lookups. The format rules are tested in a fixed order so that each failure returns a
 * specific error code before the regex acts as a catch-all. Uniqueness lookups that throw are
 * logged and treated as unique.
 */
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using CalsaBex.Models;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;

namespace CalsaBex.DomainServices;

/// <summary>
/// Proposal name validation service.
///
/// This service validates proposal names according to business rules:
/// - Must be in kebab-case format (lowercase letters, numbers, and hyphens)
/// - Minimum 3 characters, maximum 100 characters
/// - Uniqueness in both file system (openspec/changes/) and database
/// </summary>
[AutoConstructor]
public partial class ProposalNameValidationService : IProposalNameValidationService, IDomainService, ITransientDependency
{
    /// <summary>
    /// The pattern behind this field requires a lowercase letter, then a lowercase letter or digit,
    /// then optional hyphen-separated runs of letters and digits. For example, "add-login" matches,
    /// but "a-bc" fails because the second character is a hyphen.
    /// </summary>
    private static readonly Regex KebabCaseRegex = GeneratedRegex();

    private readonly ISessionRepository _sessionRepository;
    private readonly ILogger<ProposalNameValidationService> _logger;

    /// <inheritdoc />
    public async Task<ProposalNameValidationResult> ValidateNameAsync(
        string projectPath,
        string proposalName,
        Guid? currentSessionId = null)
    {
        // First validate format
        var formatValidation = ValidateNameFormat(proposalName);
        // The format check runs first, so the uniqueness lookups never receive an empty or
        // malformed name.
        if (!formatValidation.IsValid)
        {
            return formatValidation;
        }

        // Then check file system uniqueness
        var isFileSystemUnique = await IsNameUniqueInFileSystemAsync(projectPath, proposalName);
        // Only the file system is consulted on this path; database duplicates are not detected
        // here.
        if (!isFileSystemUnique)
        {
            return ProposalNameValidationResult.Failure(
                ProposalNameValidationError.DuplicateInFileSystem,
                $"A folder with name '{proposalName}' already exists in openspec/changes/");
        }

        return ProposalNameValidationResult.Success();
    }

    /// <inheritdoc />
    public async Task<ProposalNameValidationResult> ValidateNameForSessionAsync(
        ProjectId projectId,
        string proposalName,
        SessionId? currentSessionId = null)
    {
        // First validate format
        var formatValidation = ValidateNameFormat(proposalName);
        if (!formatValidation.IsValid)
        {
            return formatValidation;
        }

        // Then check database uniqueness
        var isDatabaseUnique = await IsNameUniqueInDatabaseAsync(projectId, proposalName, currentSessionId);
        // Only the database is consulted on this path; folders on disk are not checked here.
        if (!isDatabaseUnique)
        {
            return ProposalNameValidationResult.Failure(
                ProposalNameValidationError.DuplicateInDatabase,
                $"Another session in this project already uses the proposal name '{proposalName}'");
        }

        return ProposalNameValidationResult.Success();
    }

    /// <inheritdoc />
    public Task<bool> IsNameUniqueInFileSystemAsync(
        string projectPath,
        string proposalName)
    {
        try
        {
            var changesPath = Path.Combine(projectPath, "openspec", "changes");
            var proposalPath = Path.Combine(changesPath, proposalName);

            // Check active changes
            if (Directory.Exists(proposalPath))
            {
                // An active change folder with exactly this name blocks the name.
                return Task.FromResult(false);
            }

            // Also check archive directory for completed proposals
            var archivePath = Path.Combine(changesPath, "archive");
            if (Directory.Exists(archivePath))
            {
                // OfType<string> drops any null names that Path.GetFileName returns.
                var archivedFolders = Directory.GetDirectories(archivePath)
                    .Select(Path.GetFileName)
                    .OfType<string>();

                foreach (var folder in archivedFolders)
                {
                    // Archived folders are matched by the suffix "-<name>". For example, an
                    // archived "old-add-login" blocks "add-login", and it also blocks "login".
                    if (folder != null && folder.EndsWith($"-{proposalName}"))
                    {
                        return Task.FromResult(false);
                    }
                }
            }

            return Task.FromResult(true);
        }
        catch (Exception ex)
        {
            // Returning true means a failed lookup lets the name pass; the failure appears only in
            // the log.
            _logger.LogError(ex, "Error checking file system for proposal name {ProposalName}", proposalName);
            // On error, assume name is unique to avoid false positives
            return Task.FromResult(true);
        }
    }

    /// <inheritdoc />
    public async Task<bool> IsNameUniqueInDatabaseAsync(
        ProjectId projectId,
        string proposalName,
        SessionId? currentSessionId = null)
    {
        try
        {
            // CancellationToken.None means callers cannot cancel this query.
            var isInUse = await _sessionRepository.IsProposalNameInUseAsync(
                projectId,
                proposalName,
                currentSessionId,
                CancellationToken.None);

            return !isInUse;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error checking database for proposal name {ProposalName}", proposalName);
            // On error, assume name is unique to avoid false positives
            return true;
        }
    }

    /// <inheritdoc />
    public ProposalNameValidationResult ValidateNameFormat(string proposalName)
    {
        // Check if null or empty
        if (string.IsNullOrWhiteSpace(proposalName))
        {
            // Whitespace-only names are reported as Empty, not as TooShort or InvalidFormat.
            return ProposalNameValidationResult.Failure(
                ProposalNameValidationError.Empty,
                "Proposal name cannot be empty");
        }

        // Check minimum length
        if (proposalName.Length < 3)
        {
            // The bounds are inclusive, so names of length 3 and of length 100 both pass.
            return ProposalNameValidationResult.Failure(
                ProposalNameValidationError.TooShort,
                "Proposal name must be at least 3 characters long");
        }

        // Check maximum length
        if (proposalName.Length > 100)
        {
            return ProposalNameValidationResult.Failure(
                ProposalNameValidationError.TooLong,
                "Proposal name must not exceed 100 characters");
        }

        // Check for leading hyphen
        if (proposalName.StartsWith('-'))
        {
            // The hyphen checks come before the regex so these cases return their own error codes
            // instead of InvalidFormat.
            return ProposalNameValidationResult.Failure(
                ProposalNameValidationError.StartsWithHyphen,
                "Proposal name cannot start with a hyphen");
        }

        // Check for trailing hyphen
        if (proposalName.EndsWith('-'))
        {
            return ProposalNameValidationResult.Failure(
                ProposalNameValidationError.EndsWithHyphen,
                "Proposal name cannot end with a hyphen");
        }

        // Check for consecutive hyphens
        if (proposalName.Contains("--"))
        {
            return ProposalNameValidationResult.Failure(
                ProposalNameValidationError.ConsecutiveHyphens,
                "Proposal name cannot contain consecutive hyphens");
        }

        // Check for starting with digit (must start with letter)
        if (char.IsDigit(proposalName[0]))
        {
            // Indexing [0] is safe here because blank names were rejected above.
            return ProposalNameValidationResult.Failure(
                ProposalNameValidationError.StartsWithNumber,
                "Proposal name must start with a letter");
        }

        // Check kebab-case format
        if (!KebabCaseRegex.IsMatch(proposalName))
        {
            // This catches what the earlier checks allow, such as uppercase letters, underscores,
            // spaces, or a hyphen as the second character.
            return ProposalNameValidationResult.Failure(
                ProposalNameValidationError.InvalidFormat,
                "Proposal name must contain only lowercase letters, numbers, and hyphens (kebab-case)");
        }

        return ProposalNameValidationResult.Success();
    }

    [GeneratedRegex(@"^[a-z][a-z0-9](?:-?[a-z0-9]+)*$", RegexOptions.Compiled)]
    private static partial Regex GeneratedRegex();
}
