/*
 * Immutable settings for one Claude provider run: each value is a private readonly field exposed
 * through a get/init property, so it is set once in an object initializer or a with-expression and
 * only read afterwards. The parameterless constructor gives the working directory and both tool
 * lists non-null empty defaults; every other field starts at its type's default value.
 */
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.Types;
using CalsaBex.Models;
using TallaTia.Libs.Providers.ClaudeCode;

namespace CalsaBex.ClaudeHelper.AI;

/// <summary>
/// Being a record, a with-expression copies every field and changes only the properties it names.
/// </summary>
public sealed record ClaudeProviderContext
{
    private readonly CessionId? _cessionId;
    private readonly string? _heroId;
    private readonly string? _resumeCessionId;
    private readonly string? _sessionId;
    private readonly int _messageCount;
    private readonly string _workingDirectory;

    private readonly string? _model;
    private readonly string? _systemMessage;
    private readonly string? _languagePreference;
    private readonly AIRequestOptions _requestOptions;
    private readonly string[] _allowedTools;
    private readonly string[] _disallowedTools;
    private readonly PermissionMode _permissionMode;
    private readonly Func<ClaudeUserInputRequest, CancellationToken, Task<ClaudeUserInputResponse>>? _userInputHandler;
    private readonly AIRunSteering _steering;

    public CessionId? CessionId
    {
        get => _cessionId;
        init => _cessionId = value;
    }

    public string? HeroId
    {
        get => _heroId;
        init => _heroId = value;
    }

    public string? ResumeCessionId
    {
        get => _resumeCessionId;
        init => _resumeCessionId = value;
    }

    public string? SessionId
    {
        get => _sessionId;
        init => _sessionId = value;
    }

    public int MessageCount
    {
        get => _messageCount;
        init => _messageCount = value;
    }

    public string WorkingDirectory
    {
        get => _workingDirectory;
        init => _workingDirectory = value;
    }

    public string? Model
    {
        get => _model;
        init => _model = value;
    }

    public string? SystemMessage
    {
        get => _systemMessage;
        init => _systemMessage = value;
    }

    public string? LanguagePreference
    {
        get => _languagePreference;
        init => _languagePreference = value;
    }

    public AIRequestOptions? RequestOptions
    {
        get => _requestOptions;
        init => _requestOptions = value;
    }

    /// <summary>
    /// Runs before any object initializer, so initializer values replace these defaults; a caller
    /// that never sets the working directory or the tool lists gets an empty string and zero-length
    /// arrays rather than null.
    /// </summary>
    public ClaudeProviderContext()
    {
        _workingDirectory = string.Empty;
        _allowedTools = Array.Empty<string>();
        _disallowedTools = Array.Empty<string>();
    }

    /// <summary>
    /// Record equality compares this array by reference, so two contexts listing the same tool
    /// names in separate arrays are not equal; the same holds for DisallowedTools.
    /// </summary>
    public string[]? AllowedTools
    {
        get => _allowedTools;
        init => _allowedTools = value;
    }

    public string[]? DisallowedTools
    {
        get => _disallowedTools;
        init => _disallowedTools = value;
    }

    public PermissionMode PermissionMode
    {
        get => _permissionMode;
        init => _permissionMode = value;
    }

    public Func<ClaudeUserInputRequest, CancellationToken, Task<ClaudeUserInputResponse>>? UserInputHandler
    {
        get => _userInputHandler;
        init => _userInputHandler = value;
    }

    /// <summary>
    /// Steering state for follow-up messages that are injected into an active Claude stream.
    /// </summary>
    public AIRunSteering Steering
    {
        get => _steering;
        init => _steering = value;
    }
}
