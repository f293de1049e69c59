/*
 * Converts user questions and their answers between two outside request/response model families
 * and the serializable ExecutorUserQuestion record. FromLibs and FromAi both build a pending
 * question with the same item and option shape. FromLibs keeps the incoming raw JSON input. FromAi
 * rebuilds that JSON from the questions and also copies AllowCustomAnswer and IsSecret.
 * CreateExpired makes a bare expired record, while ToLibs and ToAi go the other way, keying answer
 * values by question text, and ToAi also reports whether any answer was rejected.
 */
using CalsaBex.ClaudeHelper.AI.Models;
using TallaTia.Libs.Providers.ClaudeCode;
using CalsaBex.Orleans;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace CalsaBex.Orleans;

public static class ExecutorUserQuestionMapper
{
    /// <summary>
    /// Relaxed escaping leaves non-ASCII letters and characters such as '&lt;', '&gt;' and '&amp;'
    /// unescaped in the JSON that FromAi writes, so question text stays readable in ToolInputJson.
    /// </summary>
    private static readonly JsonSerializerOptions ToolInputJsonOptions = new()
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    /// <summary>
    /// FromLibs and FromAi set the pending state; CreateExpired sets the expired state.
    /// </summary>
    public const string PendingState = "pending";
    public const string ExpiredState = "expired";

    public static ExecutorUserQuestion FromLibs(ClaudeUserInputRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        // A default, Undefined input element becomes a null ToolInputJson rather than being passed
        // to GetRawText, which cannot read an element that has no backing document.
        return new ExecutorUserQuestion
        {
            QuestionId = request.ToolUseId,
            State = PendingState,
            ToolInputJson = request.Input.ValueKind == JsonValueKind.Undefined ? null : request.Input.GetRawText(),
            Questions = request.Questions.Select(question => new ExecutorUserQuestionItem
            {
                Question = question.Question,
                Header = question.Header,
                MultiSelect = question.MultiSelect,
                Options = question.Options.Select(option => new ExecutorUserQuestionOption
                {
                    Label = option.Label,
                    Description = option.Description
                }).ToList()
            }).ToList()
        };
    }

    public static ExecutorUserQuestion FromAi(AIUserQuestionRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        // The tool input is rebuilt as
        // {"questions":[{"question","header","multiSelect","options":[{"label","description"}]}]},
        // with property names written exactly as in the anonymous types. AllowCustomAnswer and
        // IsSecret go only into Questions, not into this JSON.
        return new ExecutorUserQuestion
        {
            QuestionId = request.QuestionId,
            State = PendingState,
            ToolInputJson = JsonSerializer.Serialize(
                new
                {
                    questions = request.Questions.Select(question => new
                    {
                        question = question.Question,
                        header = question.Header,
                        multiSelect = question.MultiSelect,
                        options = question.Options.Select(option => new
                        {
                            label = option.Label,
                            description = option.Description
                        })
                    })
                },
                ToolInputJsonOptions),
            Questions = request.Questions.Select(question => new ExecutorUserQuestionItem
            {
                Question = question.Question,
                Header = question.Header,
                MultiSelect = question.MultiSelect,
                Options = question.Options.Select(option => new ExecutorUserQuestionOption
                {
                    Label = option.Label,
                    Description = option.Description
                }).ToList(),
                AllowCustomAnswer = question.AllowCustomAnswer,
                IsSecret = question.IsSecret
            }).ToList()
        };
    }

    /// <summary>
    /// Only the id and the expired state are set; the questions and the tool input keep the type's
    /// defaults.
    /// </summary>
    public static ExecutorUserQuestion CreateExpired(string questionId)
    {
        return new ExecutorUserQuestion
        {
            QuestionId = questionId,
            State = ExpiredState
        };
    }

    public static ClaudeUserInputResponse ToLibs(IEnumerable<ExecutorUserQuestionAnswer> answers)
    {
        ArgumentNullException.ThrowIfNull(answers);

        // ToDictionary throws if two answers share the same Question text (compared ordinally, so
        // case matters) or if a Question is null; each Values sequence is copied into its own
        // list.
        return new ClaudeUserInputResponse(answers.ToDictionary(
            answer => answer.Question,
            answer => (IReadOnlyList<string>)answer.Values.ToList(),
            StringComparer.Ordinal));
    }

    public static AIUserQuestionResponse ToAi(IEnumerable<ExecutorUserQuestionAnswer> answers)
    {
        ArgumentNullException.ThrowIfNull(answers);

        // The answers are read twice, once for the dictionary and once for Any, so they are
        // materialized first. Empty input gives an empty map with Rejected false.
        var answerList = answers.ToList();
        return new AIUserQuestionResponse(
            answerList.ToDictionary(
                answer => answer.Question,
                answer => (IReadOnlyList<string>)answer.Values.ToList(),
                StringComparer.Ordinal),
            answerList.Any(answer => answer.Rejected));
    }
}
