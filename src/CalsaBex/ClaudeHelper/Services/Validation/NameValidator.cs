using System.Text.RegularExpressions;

namespace CalsaBex.ClaudeHelper.Services.Validation;

/// <summary>
/// Service for validating repository and folder names
/// </summary>
public class NameValidator
{
    private const int MaxNameLength = 255;

    private static readonly string[] ReservedNames = { ".git", "HEAD", "config", "objects", "refs", "info", "hooks" };

    /// <summary>
    /// Validate repository name against potential issues
    /// </summary>
    public ValidationResult ValidateRepositoryName(string name)
    {
        var result = new ValidationResult { IsValid = true };

        // Empty or whitespace names return at once with a single error, skipping all warning
        // checks.
        if (string.IsNullOrWhiteSpace(name))
        {
            result.IsValid = false;
            result.Errors.Add("仓库名称不能为空");
            return result;
        }

        // Check for length (Windows path limitation)
        if (name.Length > MaxNameLength)
        {
            result.IsValid = false;
            result.Errors.Add($"仓库名称超过最大长度限制 ({MaxNameLength} 字符)");
        }

        // Check for dots in folder name (can cause CLI parsing issues)
        if (name.Contains('.'))
        {
            result.HasWarnings = true;
            result.Warnings.Add("仓库名称包含小数点，可能导致命令行工具解析错误");
        }

        // Check for space characters
        if (name.Contains(' '))
        {
            result.HasWarnings = true;
            result.Warnings.Add("仓库名称包含空格，可能导致路径处理问题");
        }

        // Check for special characters that might cause issues
        if (ContainsSpecialCharacters(name))
        {
            result.HasWarnings = true;
            result.Warnings.Add("仓库名称包含特殊字符（@, #, $, %, ^, &, *, 等）");
        }

        // Check for names reserved by Git (case-insensitive)
        if (ReservedNames.Contains(name, StringComparer.OrdinalIgnoreCase))
        {
            result.HasWarnings = true;
            result.Warnings.Add("仓库名称与系统保留名称冲突，可能导致 Git 操作异常");
        }

        // Check for hidden directories
        if (name.StartsWith('.'))
        {
            result.HasWarnings = true;
            result.Warnings.Add("仓库名称以点开头，可能被系统隐藏");
        }

        return result;
    }

    /// <summary>
    /// Check if a directory should be excluded from scanning
    /// </summary>
    public bool ShouldExcludeDirectory(string dirName, IEnumerable<string>? excludePatterns = null)
    {
        // Exclude common build/dependency directories
        var alwaysExclude = new[]
        {
            "node_modules", ".git", "dist", "build", "out", "output", "target", "bin", "obj",
            ".vscode", ".idea", ".vs", "coverage", ".next", ".nuxt", ".cache", "tmp", "temp"
        };

        // Lowercasing makes the fixed list case-insensitive, matching the IgnoreCase used for
        // custom patterns.
        if (alwaysExclude.Contains(dirName.ToLower()))
        {
            return true;
        }

        // Check custom exclude patterns
        if (excludePatterns != null)
        {
            foreach (var pattern in excludePatterns)
            {
                try
                {
                    // Patterns are unanchored, so "test" also excludes "my-tests"; an invalid
                    // pattern is skipped instead of failing the scan.
                    if (Regex.IsMatch(dirName, pattern, RegexOptions.IgnoreCase))
                    {
                        return true;
                    }
                }
                catch (ArgumentException)
                {
                    // Invalid regex pattern, skip
                }
            }
        }

        return false;
    }

    private static bool ContainsSpecialCharacters(string name)
    {
        var specialChars = new[] { '@', '#', '$', '%', '^', '&', '*', '(', ')', '+', '=', '{', '}', '[', ']', '|', '\\', ':', ';', '"', '\'', '<', '>', ',', '?', '/', '~', '`' };
        return name.Any(c => specialChars.Contains(c));
    }
}
