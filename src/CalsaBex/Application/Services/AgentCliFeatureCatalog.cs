namespace CalsaBex.Application.Services;

/// <summary>
/// Describes a runtime capability exposed by an agent CLI.
/// </summary>
/// <param name="Key">Stable feature key sent to the web client.</param>
/// <param name="Visible">Whether this feature is exposed to the current UI.</param>
public sealed record AgentCliFeatureDefinition(
    string Key,
    bool Visible);

/// <summary>
/// Centralized catalog for agent CLI feature capabilities.
/// </summary>
public static class AgentCliFeatureCatalog
{
    public const string Chat = "chat";
    public const string Image = "image";
    public const string Resume = "resume";
    public const string AskUserQuestion = "ask_user_question";
    public const string BuiltInSkills = "built_in_skills";
    public const string Steer = "steer";
    public const string Magpie = "magpie";
    /// <summary>
    /// Catalog entry with Visible false: it appears in All and Keys but is not exposed to the
    /// current UI.
    /// </summary>
    public const string TaskAgentFamily = "task_agent_family";

    /// <summary>
    /// All supported agent CLI features.
    /// </summary>
    public static IReadOnlyList<AgentCliFeatureDefinition> All { get; } =
    [
        new(Chat, true),
        new(Image, true),
        new(Resume, true),
        new(AskUserQuestion, true),
        new(BuiltInSkills, true),
        new(Steer, true),
        new(Magpie, true),
        new(TaskAgentFamily, false)
    ];

    /// <summary>
    /// Stable public feature key list in catalog order.
    /// </summary>
    public static IReadOnlyList<string> Keys { get; } =
        All.Select(feature => feature.Key).ToList();
}
