using System.Text.Json;

namespace CalsaBex.Application.MonoSpecs;

/// <summary>
/// Service for parsing VS Code workspace JSON files.
/// Extracts folder paths from workspace files to identify external repositories.
/// </summary>
public class WorkspaceParser : IWorkspaceParser
{
    /// <summary>
    /// Default GitHub organization used when none is specified.
    /// </summary>
    private const string DefaultGithubOrg = "TallaTia-org";

    /// <summary>
    /// Parses a VS Code workspace file and extracts folder paths.
    /// </summary>
    /// <param name="projectPath">The absolute path to the project directory.</param>
    /// <param name="workspaceRelativePath">The relative path to the workspace file from the project directory.</param>
    /// <returns>A <see cref="WorkspaceLoadResult"/> containing the parsed workspace data and any warnings.</returns>
    /// <exception cref="WorkspaceNotFoundException">Thrown when the workspace file cannot be found.</exception>
    /// <exception cref="InvalidWorkspaceJsonException">Thrown when the workspace file contains invalid JSON.</exception>
    public async Task<WorkspaceLoadResult> ParseAsync(string projectPath, string workspaceRelativePath)
    {
        var result = new WorkspaceLoadResult();

        // Build full workspace path
        var fullPath = Path.IsPathRooted(workspaceRelativePath)
            ? workspaceRelativePath
            : Path.Combine(projectPath, workspaceRelativePath);

        // Check if workspace file exists
        if (!File.Exists(fullPath))
        {
            // The exception reports the combined path, so the caller sees where the lookup
            // actually happened.
            throw new WorkspaceNotFoundException(fullPath, projectPath);
        }

        // Read file content
        string jsonContent;
        try
        {
            // Any read failure, such as a permissions or sharing error, is reported as not found
            // with the cause attached.
            jsonContent = await File.ReadAllTextAsync(fullPath);
        }
        catch (Exception ex)
        {
            throw new WorkspaceNotFoundException(fullPath, projectPath, ex);
        }

        // Parse JSON
        WorkspaceFile? workspaceFile;
        try
        {
            // Workspace files often hold comments and trailing commas, which strict JSON parsing
            // would reject.
            var jsonOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                AllowTrailingCommas = true,
                ReadCommentHandling = JsonCommentHandling.Skip
            };

            // A literal "null" document deserializes to null instead of throwing, which is handled
            // below as an empty workspace.
            workspaceFile = JsonSerializer.Deserialize<WorkspaceFile>(jsonContent, jsonOptions);
        }
        catch (JsonException ex)
        {
            throw new InvalidWorkspaceJsonException(fullPath, ex.Message, ex);
        }

        // Check for missing or empty folders array
        if (workspaceFile == null)
        {
            // An empty folder list is still set so that IsSuccess stays true and callers never see
            // a null Folders list.
            result.WorkspaceFile = new WorkspaceFile { Folders = new List<WorkspaceFolder>() };
            result.Warnings.Add("Workspace file is empty or contains no valid data.");
            return result;
        }

        if (workspaceFile.Folders == null)
        {
            workspaceFile.Folders = new List<WorkspaceFolder>();
            // This is only a warning; parsing goes on and returns an empty but successful result.
            result.Warnings.Add("Workspace file does not contain a 'folders' field. No repositories will be imported.");
        }

        // Validate folders and filter out invalid ones
        var validFolders = new List<WorkspaceFolder>();

        foreach (var folder in workspaceFile.Folders)
        {
            if (folder == null)
            {
                // A null entry in the JSON array deserializes to a null element, and it is
                // skipped.
                result.Warnings.Add("Encountered null folder entry in workspace file.");
                continue;
            }

            if (string.IsNullOrWhiteSpace(folder.Path))
            {
                result.Warnings.Add($"Skipping folder with empty or whitespace path in workspace file.");
                continue;
            }

            validFolders.Add(folder);
        }

        // The parsed list is swapped for the filtered one, so later code sees only entries with a
        // non-blank Path, and ValidFolderCount matches Folders.Count.
        result.WorkspaceFile = workspaceFile;
        result.WorkspaceFile.Folders = validFolders;
        result.ValidFolderCount = validFolders.Count;

        // Add warnings about path validation
        result.Warnings.AddRange(GetPathValidationWarnings(validFolders));

        return result;
    }

    /// <summary>
    /// Analyzes folder paths for potential issues and returns warnings.
    /// </summary>
    /// <param name="folders">The list of workspace folders to validate.</param>
    /// <returns>A list of warning messages for invalid paths.</returns>
    private static List<string> GetPathValidationWarnings(List<WorkspaceFolder> folders)
    {
        var warnings = new List<string>();

        foreach (var folder in folders)
        {
            // Check for potentially invalid paths (for informational purposes)
            if (!string.IsNullOrWhiteSpace(folder.Path))
            {
                // Check for obviously wrong paths (e.g., containing parent directory references)
                if (folder.Path.Contains(".."))
                {
                    // A plain substring check, so a name such as "a..b" also triggers this
                    // warning.
                    warnings.Add($"Folder path contains parent directory reference: {folder.Path}");
                }

                // Check for absolute paths (may cause issues across different environments)
                if (Path.IsPathRooted(folder.Path))
                {
                    // One path can get both warnings; neither removes the folder from the result.
                    warnings.Add($"Folder path is absolute (may not work across different environments): {folder.Path}");
                }
            }
        }

        return warnings;
    }
}
