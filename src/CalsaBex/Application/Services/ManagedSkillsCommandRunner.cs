using TallaTia.Libs.Core.Discovery;

namespace CalsaBex.Application.Services;

/// <summary>
/// Runs the <c>skills</c> CLI, found on the PATH of the resolved runtime environment, in the given
/// workspace or else in the user's home folder.
/// </summary>
public sealed class ManagedSkillsCommandRunner : IManagedSkillsCommandRunner
{
    private const string SkillsExecutable = "skills";

    private readonly ISkillInstallCommandRunner _commandRunner;
    private readonly CliExecutableResolver _executableResolver;

    public ManagedSkillsCommandRunner(ISkillInstallCommandRunner commandRunner, CliExecutableResolver executableResolver)
    {
        _commandRunner = commandRunner;
        _executableResolver = executableResolver;
    }

    public Task<SkillInstallCommandExecutionResult> ExecuteAsync(
        ManagedSkillsCommandExecutionRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var environment = request.Environment.ToDictionary(pair => pair.Key, pair => (string?)pair.Value);
        var executablePath = _executableResolver.ResolveExecutablePath(SkillsExecutable, environment);
        if (executablePath is null)
        {
            return Task.FromResult(new SkillInstallCommandExecutionResult(
                false, false, null, null, $"Executable '{SkillsExecutable}' was not found in the resolved runtime environment."));
        }

        return _commandRunner.ExecuteAsync(
            new SkillInstallCommandExecutionRequest(
                executablePath,
                request.Arguments,
                request.Environment,
                request.Timeout,
                request.MaxCapturedOutputCharacters,
                request.OnProgressAsync,
                request.Workspace ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)),
            cancellationToken);
    }
}
