/*
 * Checks an OpenSpec proposal folder on disk and a session's state before the execute, start and
 * archive steps, and reports every problem inside a result object instead of throwing.
 * ValidateProposalFiles looks under <workingDirectory>/openspec/changes/<name> for the required
 * markdown files. When that folder is missing, it suggests a sibling folder whose name is close by
 * edit-distance similarity. Each session validator builds an OpenspecValidationResultDto that
 * starts valid and adds one named check per rule, with Success, Warning or Error status; only
 * Error checks and caught exceptions clear IsValid. The logger is the only shared state, so calls
 * are independent and can come in any order.
 */
using Microsoft.Extensions.Logging;
using CalsaBex.DomainServices.Models;
using ValidationResult = CalsaBex.DomainServices.Models.ValidationResult;
using CalsaBex.Models;

namespace CalsaBex.DomainServices;

/// <summary>
/// OpenSpec 文件验证服务
/// 负责验证 OpenSpec 提案文件、执行权限等
/// </summary>
public class OpenSpecValidationService
{
    private readonly ILogger<OpenSpecValidationService> _logger;

    public OpenSpecValidationService(ILogger<OpenSpecValidationService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// 验证提案文件
    /// 检查 openspec/changes/{proposal-name}/ 目录下是否包含 proposal.md
    /// </summary>
    /// <param name="proposalName">提案名称</param>
    /// <param name="workingDirectory">工作目录</param>
    /// <returns>验证结果</returns>
    public async Task<ValidationResult> ValidateProposalFiles(string proposalName, string workingDirectory)
    {
        // The proposal name is stored first so it is still reported on the early return for a
        // missing folder and on the exception path.
        var result = new ValidationResult { ProposalName = proposalName };

        try
        {
            // The parent changes path is kept apart from the proposal path because the suggestion
            // search scans the sibling folders inside it.
            var changesPath = Path.Combine(workingDirectory, "openspec", ChangesDirectoryName);
            var proposalPath = Path.Combine(changesPath, proposalName);

            _logger.LogDebug("Validating proposal files at: {Path}", proposalPath);

            // 检查目录是否存在
            if (!Directory.Exists(proposalPath))
            {
                // This early return never assigns IsValid, so the result keeps the default of its
                // type. MissingFiles here records the full directory path, prefixed with
                // "Directory: ", rather than a bare file name.
                _logger.LogWarning("Proposal directory not found: {Path}", proposalPath);
                result.MissingFiles.Add($"Directory: {proposalPath}");
                // The suggestion is null when no sibling folder scores above the similarity
                // threshold.
                result.SuggestedFolderName = await FindSimilarFolderName(changesPath, proposalName);
                return result;
            }

            // 获取目录中的文件
            var existingFiles = Directory.GetFiles(proposalPath, "*.md")
                .Select(f => Path.GetFileName(f))
                .ToList();
            // Only .md files directly inside the proposal folder are listed, by bare file name;
            // subfolders are not searched.
            result.ExistingFiles = existingFiles;

            // 检查必需文件
            foreach (var requiredFile in RequiredFiles)
            {
                // Each required file is tested on disk with File.Exists, not looked up in the
                // listed names, so the required list does not depend on the *.md filter above.
                var filePath = Path.Combine(proposalPath, requiredFile);
                if (!File.Exists(filePath))
                {
                    result.MissingFiles.Add(requiredFile);
                    _logger.LogWarning("Missing required file: {File}", requiredFile);
                }
            }

            // 更新状态
            result.IsValid = result.MissingFiles.Count == 0;

            if (result.IsValid)
            {
                _logger.LogDebug("Proposal validation passed for: {ProposalName}", proposalName);
            }
        }
        catch (Exception ex)
        {
            // An I/O failure such as denied access lands here. IsValid is left as it was, and
            // MissingFiles may already hold entries added before the failure.
            _logger.LogError(ex, "Error validating proposal files for: {ProposalName}", proposalName);
            result.ErrorDetails = ex.Message;
        }

        // The result is already computed; the only real await in this method is the suggestion
        // lookup on the missing-folder path.
        return await Task.FromResult(result);
    }

    /// <summary>
    /// 查找相似的文件夹名称（用于纠错建议）
    /// </summary>
    private async Task<string?> FindSimilarFolderName(string changesPath, string proposalName)
    {
        try
        {
            // With no changes folder there are no candidates, so no suggestion is offered.
            if (!Directory.Exists(changesPath))
            {
                return null;
            }

            // Only folder names are compared, not full paths; empty names are dropped before
            // scoring.
            var directories = Directory.GetDirectories(changesPath)
                .Select(d => Path.GetFileName(d))
                .Where(d => !string.IsNullOrEmpty(d))
                .ToList();

            // 简单的相似度匹配
            var similarDir = directories
                .Where(d => CalculateSimilarity(d, proposalName) > 0.7)
                .FirstOrDefault();

            // The first folder that scores above 0.7, in GetDirectories order, is returned, not
            // the best match. For example, "add-logn" against "add-login" has distance 1 over
            // length 9, which gives 0.889, so it qualifies.
            return similarDir;
        }
        catch
        {
            // Any enumeration failure yields no suggestion, so this lookup cannot turn into an
            // exception in the caller.
            return null;
        }
    }

    /// <summary>
    /// 计算字符串相似度（使用简化版 Levenshtein 距离）
    /// </summary>
    private static double CalculateSimilarity(string a, string b)
    {
        // A case-insensitive exact match scores 1.0. This also covers two empty strings, which
        // keeps the division below from being zero over zero.
        if (a.Equals(b, StringComparison.OrdinalIgnoreCase))
        {
            return 1.0;
        }

        var distance = LevenshteinDistance(a.ToLowerInvariant(), b.ToLowerInvariant());
        var maxLength = Math.Max(a.Length, b.Length);
        // The distance is scaled by the longer length: "fix-bug" against "fix-bugs" gives 1 - 1/8
        // = 0.875, and completely different strings of equal length give 0.
        return 1.0 - (double)distance / maxLength;
    }

    /// <summary>
    /// 计算 Levenshtein 距离
    /// </summary>
    private static int LevenshteinDistance(string a, string b)
    {
        // matrix[i, j] holds the edit distance between the first i characters of a and the first j
        // characters of b, so the table needs (|a|+1) × (|b|+1) cells.
        var matrix = new int[a.Length + 1, b.Length + 1];

        for (int i = 0; i <= a.Length; i++)
        {
            // Turning i characters into an empty string costs i deletions; the loop below fills
            // the first row the same way with insertions.
            matrix[i, 0] = i;
        }

        for (int j = 0; j <= b.Length; j++)
        {
            matrix[0, j] = j;
        }

        for (int i = 1; i <= a.Length; i++)
        {
            for (int j = 1; j <= b.Length; j++)
            {
                int cost = (b[j - 1] == a[i - 1]) ? 0 : 1;
                // Each cell takes the cheapest of a deletion, an insertion, or a substitution; the
                // substitution is free when the characters match.
                matrix[i, j] = Math.Min(
                    Math.Min(matrix[i - 1, j] + 1, matrix[i, j - 1] + 1),
                    matrix[i - 1, j - 1] + cost);
            }
        }

        // The bottom-right cell covers both whole strings; for "fix-bug" against "fix-bugs" it is
        // 1, a single insertion.
        return matrix[a.Length, b.Length];
    }

    /// <summary>
    /// 验证执行权限
    /// 验证会话状态和 OpenSpec 文件是否满足执行条件
    /// </summary>
    /// <param name="session">会话实体</param>
    /// <param name="workingDirectory">工作目录</param>
    /// <returns>执行前验证结果</returns>
    public async Task<OpenspecValidationResultDto> ValidateExecuteAsync(Session session, string workingDirectory)
    {
        // IsValid starts true and only Error checks set it to false; Warning checks are
        // informational and never block.
        var result = new OpenspecValidationResultDto { IsValid = true };

        try
        {
            // 检查提案名称是否已设置
            if (string.IsNullOrWhiteSpace(session.ProposalName))
            {
                result.Checks.Add(new ValidationCheckDto
                {
                    Name = "提案名称已设置",
                    Status = ValidationCheckStatus.Error,
                    Message = "提案名称未设置，请先生成提案名称"
                });
                result.IsValid = false;
            }
            else
            {
                result.Checks.Add(new ValidationCheckDto
                {
                    Name = "提案名称已设置",
                    Status = ValidationCheckStatus.Success,
                    Message = $"提案名称: {session.ProposalName}"
                });
            }

            // 检查 OpenSpec 文件夹是否存在
            var changesPath = Path.Combine(workingDirectory, "openspec", ChangesDirectoryName);
            // When ProposalName is null, the ?? "" makes this path equal to the changes folder
            // itself, so the folder check below then tests the changes folder.
            var proposalPath = Path.Combine(changesPath, session.ProposalName ?? "");

            if (!Directory.Exists(proposalPath))
            {
                result.Checks.Add(new ValidationCheckDto
                {
                    Name = "OpenSpec 文件夹存在",
                    Status = ValidationCheckStatus.Error,
                    Message = $"提案文件夹不存在: {proposalPath}"
                });
                result.IsValid = false;
            }
            else
            {
                result.Checks.Add(new ValidationCheckDto
                {
                    Name = "OpenSpec 文件夹存在",
                    Status = ValidationCheckStatus.Success
                });
            }

            // 检查 proposal.md 是否存在
            if (!string.IsNullOrEmpty(session.ProposalName))
            {
                // This check runs only when the name is non-empty, so a session with no name
                // yields three checks instead of four.
                var proposalMdPath = Path.Combine(proposalPath, ProposalFileName);
                if (!File.Exists(proposalMdPath))
                {
                    result.Checks.Add(new ValidationCheckDto
                    {
                        Name = "proposal.md 文件存在",
                        Status = ValidationCheckStatus.Error,
                        Message = "提案文件 proposal.md 不存在"
                    });
                    result.IsValid = false;
                }
                else
                {
                    result.Checks.Add(new ValidationCheckDto
                    {
                        Name = "proposal.md 文件存在",
                        Status = ValidationCheckStatus.Success
                    });
                }
            }

            // 检查会话状态是否允许执行
            if (session.Status != SessionStatus.Reviewing)
            {
                // Any status other than Reviewing adds only a warning, so execution is not blocked
                // by status.
                result.Checks.Add(new ValidationCheckDto
                {
                    Name = "会话状态允许执行",
                    Status = ValidationCheckStatus.Warning,
                    Message = $"当前状态: {GetSessionStatusDisplayName(session.Status)}。建议在审查完成状态下执行"
                });
            }
            else
            {
                result.Checks.Add(new ValidationCheckDto
                {
                    Name = "会话状态允许执行",
                    Status = ValidationCheckStatus.Success,
                    Message = $"当前状态: {GetSessionStatusDisplayName(session.Status)}"
                });
            }

            _logger.LogInformation(
                "Execute validation completed for session {SessionId}, IsValid: {IsValid}",
                session.Id, result.IsValid);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error validating execute for session {SessionId}", session.Id);
            // Checks added before the failure stay in the list, and this Error entry is appended
            // after them.
            result.Checks.Add(new ValidationCheckDto
            {
                Name = "验证过程",
                Status = ValidationCheckStatus.Error,
                Message = $"验证过程出错: {ex.Message}"
            });
            result.IsValid = false;
        }

        return await Task.FromResult(result);
    }

    /// <summary>
    /// 验证待执行操作
    /// 检查会话状态是否可以从当前状态转为待执行
    /// </summary>
    /// <param name="session">会话实体</param>
    /// <returns>开始执行前验证结果</returns>
    public async Task<OpenspecValidationResultDto> ValidateStartAsync(Session session)
    {
        // Start validation has a single blocking rule, the session type; status and name only add
        // warnings.
        var result = new OpenspecValidationResultDto { IsValid = true };

        try
        {
            // 检查会话状态是否允许转为待执行
            if (session.Status != SessionStatus.Reviewing &&
                session.Status != SessionStatus.ExecutionCompleted &&
                session.Status != SessionStatus.Completed)
            {
                // Reviewing, ExecutionCompleted and Completed count as ready; every other status
                // gets a warning.
                result.Checks.Add(new ValidationCheckDto
                {
                    Name = "会话状态允许转为待执行",
                    Status = ValidationCheckStatus.Warning,
                    Message = $"当前状态: {GetSessionStatusDisplayName(session.Status)}。建议在审查完成后设置"
                });
            }
            else
            {
                result.Checks.Add(new ValidationCheckDto
                {
                    Name = "会话状态允许转为待执行",
                    Status = ValidationCheckStatus.Success,
                    Message = $"当前状态: {GetSessionStatusDisplayName(session.Status)}"
                });
            }

            // 检查是否已生成提案（如果有提案名称）
            if (string.IsNullOrWhiteSpace(session.ProposalName))
            {
                result.Checks.Add(new ValidationCheckDto
                {
                    Name = "提案已审查",
                    Status = ValidationCheckStatus.Warning,
                    Message = "提案名称未设置，建议先生成并审查提案"
                });
            }
            else
            {
                result.Checks.Add(new ValidationCheckDto
                {
                    Name = "提案已审查",
                    Status = ValidationCheckStatus.Success,
                    Message = $"提案名称: {session.ProposalName}"
                });
            }

            // 检查会话类型
            if (session.Type != SessionType.Proposal)
            {
                // This is the only rule here that sets IsValid to false outside the catch block.
                result.Checks.Add(new ValidationCheckDto
                {
                    Name = "会话类型",
                    Status = ValidationCheckStatus.Error,
                    Message = $"只有提案会话可以转为待执行状态"
                });
                result.IsValid = false;
            }
            else
            {
                result.Checks.Add(new ValidationCheckDto
                {
                    Name = "会话类型",
                    Status = ValidationCheckStatus.Success,
                    Message = "提案会话"
                });
            }

            _logger.LogInformation(
                "Start validation completed for session {SessionId}, IsValid: {IsValid}",
                session.Id, result.IsValid);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error validating start for session {SessionId}", session.Id);
            result.Checks.Add(new ValidationCheckDto
            {
                Name = "验证过程",
                Status = ValidationCheckStatus.Error,
                Message = $"验证过程出错: {ex.Message}"
            });
            result.IsValid = false;
        }

        return await Task.FromResult(result);
    }

    /// <summary>
    /// 验证归档操作
    /// 检查会话状态和 OpenSpec 文件是否满足归档条件
    /// </summary>
    /// <param name="session">会话实体</param>
    /// <returns>归档前验证结果</returns>
    public async Task<OpenspecValidationResultDto> ValidateArchiveAsync(Session session)
    {
        // Every archive rule reports a Warning at most, so IsValid ends up false only through the
        // catch block.
        var result = new OpenspecValidationResultDto { IsValid = true };

        try
        {
            // 检查会话状态是否允许归档
            if (session.Status != SessionStatus.Completed &&
                session.Status != SessionStatus.ExecutionCompleted)
            {
                result.Checks.Add(new ValidationCheckDto
                {
                    Name = "会话状态允许归档",
                    Status = ValidationCheckStatus.Warning,
                    Message = $"当前状态: {GetSessionStatusDisplayName(session.Status)}。建议在执行完成后归档"
                });
            }
            else
            {
                result.Checks.Add(new ValidationCheckDto
                {
                    Name = "会话状态允许归档",
                    Status = ValidationCheckStatus.Success,
                    Message = $"当前状态: {GetSessionStatusDisplayName(session.Status)}"
                });
            }

            // 检查是否已执行过提案操作（有提案名称）
            if (string.IsNullOrWhiteSpace(session.ProposalName))
            {
                result.Checks.Add(new ValidationCheckDto
                {
                    Name = "提案名称已设置",
                    Status = ValidationCheckStatus.Warning,
                    Message = "提案名称未设置，归档可能无法正确关联提案文件"
                });
            }
            else
            {
                result.Checks.Add(new ValidationCheckDto
                {
                    Name = "提案名称已设置",
                    Status = ValidationCheckStatus.Success,
                    Message = $"提案名称: {session.ProposalName}"
                });
            }

            // 检查会话类型
            if (session.Type != SessionType.Proposal)
            {
                result.Checks.Add(new ValidationCheckDto
                {
                    Name = "会话类型",
                    Status = ValidationCheckStatus.Warning,
                    Message = $"非提案会话归档将使用标准归档流程"
                });
            }
            else
            {
                result.Checks.Add(new ValidationCheckDto
                {
                    Name = "会话类型",
                    Status = ValidationCheckStatus.Success,
                    Message = "提案会话"
                });
            }

            _logger.LogInformation(
                "Archive validation completed for session {SessionId}, IsValid: {IsValid}",
                session.Id, result.IsValid);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error validating archive for session {SessionId}", session.Id);
            result.Checks.Add(new ValidationCheckDto
            {
                Name = "验证过程",
                Status = ValidationCheckStatus.Error,
                Message = $"验证过程出错: {ex.Message}"
            });
            result.IsValid = false;
        }

        return await Task.FromResult(result);
    }

    /// <summary>
    /// 获取会话状态显示名称
    /// </summary>
    private static string GetSessionStatusDisplayName(SessionStatus status)
    {
        // Unmapped statuses fall back to the enum name, so a new status still displays without
        // changes here.
        return status switch
        {
            SessionStatus.Init => "初始化",
            SessionStatus.Completed => "已完成",
            SessionStatus.Archived => "已归档",
            SessionStatus.Drafting => "草稿中",
            SessionStatus.ExecutionCompleted => "执行完成",
            SessionStatus.Optimizing => "优化中",
            SessionStatus.Openspecing => "生成规划中",
            SessionStatus.Reviewing => "审查中",
            SessionStatus.Executing => "执行中",
            SessionStatus.WaitingForReply => "等待回复",
            SessionStatus.Archiving => "归档中",
            _ => status.ToString()
        };
    }

    // 常量定义
    private const string ChangesDirectoryName = "changes";
    /// <summary>
    /// ValidateExecuteAsync uses this constant directly, so adding entries to RequiredFiles does
    /// not change the execute check.
    /// </summary>
    private const string ProposalFileName = "proposal.md";
    /// <summary>
    /// This list drives the required-file loop in ValidateProposalFiles; it currently requires
    /// proposal.md alone.
    /// </summary>
    private static readonly string[] RequiredFiles = new[] { ProposalFileName };
}
