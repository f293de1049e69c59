/*
 * Streams a Claude Code SDK query back to the caller, wrapping each SDK message in a
 * ClaudeStreamMessage. It first maps ClaudeSessionOptions onto the SDK options, including a copy
 * of the current runtime environment scope. It then steps through the SDK enumerator by hand, so a
 * failure is held until the enumerator has been disposed and is only then rethrown.
 */
#nullable enable
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using CalsaBex.ClaudeHelper;
using CalsaBex.ClaudeHelper.Types;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;

namespace CalsaBex.ClaudeHelper;

public class ClaudeStreamManager : IClaudeStreamManager
{
  public async IAsyncEnumerable<ClaudeStreamMessage> SendMessageAsync(string message, ClaudeSessionOptions options, [EnumeratorCancellation] CancellationToken token = default)
  {
    // Exactly one of the two ids must be set: both set or neither set throws.
    if (options is { CessionId: not null, ResumeCessionId: not null } || (options.CessionId is null && options.ResumeCessionId is null))
    {
      throw new ArgumentException("Must specify either CessionId or ResumeCessionId.");
    }

    var claudeCodeOptions = new ClaudeCodeOptions
    {
      WorkingDirectory = options.WorkingDirectory,
      Resume = options.ResumeCessionId?.Value,
      SessionId = options.CessionId?.Value,
      AllowedTools = options.AllowedTools,
      DisallowedTools = options.DisallowedTools,
      PermissionMode = options.PermissionMode,
      Model = options.Model,
      AddDirs = options.AddDir?.ToList(),
      EnvironmentVariables = AgentCliRuntimeEnvironmentScope.CurrentEnvironment?.ToDictionary(
        static pair => pair.Key,
        static pair => pair.Value,
        StringComparer.Ordinal)
    };

    // Cancellation already goes to QueryAsync, so the enumerator itself gets no token.
    IAsyncEnumerator<IMessage> enumerator = ClaudeCodeSDK.QueryAsync(message, claudeCodeOptions, token).GetAsyncEnumerator(default);
    Exception? failure = null;
    try
    {
      while (true)
      {
        bool hasNext;
        // C# allows no yield return inside a try that has a catch, so the error is stored and the
        // loop exits.
        try
        {
          hasNext = await enumerator.MoveNextAsync();
        }
        catch (Exception exception)
        {
          failure = exception;
          break;
        }

        if (!hasNext)
        {
          break;
        }

        var sdkMessage = enumerator.Current;
        yield return new ClaudeStreamMessage
        {
          Type = sdkMessage.Type,
          Message = sdkMessage,
          IsSuccess = true,
          Timestamp = DateTime.UtcNow
        };
      }
    }
    finally
    {
      // This also runs when the consumer stops enumerating early.
      await enumerator.DisposeAsync();
    }

    if (failure is not null)
    {
      // The exception is rethrown with its original stack trace.
      ExceptionDispatchInfo.Capture(failure).Throw();
    }
  }
}
