using TallaTia.Libs.Providers.ClaudeCode;

namespace CalsaBex.ClaudeHelper.Types;

/// <summary>
/// Wraps a question the CLI asks the user, so it travels through the same message pipeline as
/// CLI output.
/// </summary>
public sealed class UserQuestionMessage : IMessage
{
    public UserQuestionMessage(ClaudeUserInputRequest request)
    {
        Request = request;
    }

    /// <summary>
    /// Fixed discriminator that consumers use to tell this message apart.
    /// </summary>
    public string Type => "user_question";

    public string? RawJson { get; set; }

    public ClaudeUserInputRequest Request { get; }
}
