/*
 * String identifiers for commands, each a lowercase dotted name ending in a ".v1" suffix. Several
 * come in pairs, such as subscribe and unsubscribe, or join and leave.
 */
namespace CalsaBex.Models;

/// <summary>
/// 指令类型常量定义
/// </summary>
public static class CommandTypes
{
    /// <summary>
    /// 订阅会话指令
    /// 用于订阅指定会话的消息流
    /// </summary>
    public const string SUBSCRIBE_TO_SESSION = "subscribe.to.session.v1";

    /// <summary>
    /// 取消订阅会话指令
    /// 用于取消订阅已订阅的会话
    /// </summary>
    public const string UNSUBSCRIBE_FROM_SESSION = "unsubscribe.from.session.v1";

    public const string JOIN_REMOTE_VOICE_INPUT = "join.remote.voice.input.v1";

    public const string LEAVE_REMOTE_VOICE_INPUT = "leave.remote.voice.input.v1";

    public const string SEND_REMOTE_VOICE_INPUT = "send.remote.voice.input.v1";

    public const string EXECUTE_REMOTE_VOICE_INPUT_COMMAND = "execute.remote.voice.input.command.v1";

    public const string REPORT_REMOTE_VOICE_INPUT_COMMAND_RESULT = "report.remote.voice.input.command.result.v1";

    public const string ANSWER_SESSION_QUESTION = "answer.session.question.v1";

    /// <summary>
    /// Differs from ANSWER_SESSION_QUESTION only by the plural "questions" segment, so the two
    /// share the prefix "answer.session.question" and must be told apart by exact comparison.
    /// </summary>
    public const string ANSWER_SESSION_QUESTIONS = "answer.session.questions.v1";
}
