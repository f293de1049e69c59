/*
 * Uppercase snake-case error codes for quick actions: a bad request, no authorization, an unknown
 * command, a failed or timed-out run, and a bad working directory, project, or sub-path.
 */
namespace CalsaBex.Application.Contracts.Dto;

public static class QuickActionErrorCodes
{
    public const string InvalidRequest = "INVALID_REQUEST";
    public const string Unauthorized = "UNAUTHORIZED";
    public const string CommandNotFound = "COMMAND_NOT_FOUND";
    public const string ExecutionFailed = "EXECUTION_FAILED";
    public const string Timeout = "TIMEOUT";
    public const string InvalidWorkingDir = "INVALID_WORKING_DIR";
    public const string ProjectNotFound = "PROJECT_NOT_FOUND";
    public const string SubPathNotFound = "SUB_PATH_NOT_FOUND";
}
