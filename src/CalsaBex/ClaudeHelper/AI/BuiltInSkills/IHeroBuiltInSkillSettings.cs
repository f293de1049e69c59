/*
 * Per-hero settings keyed by hero id, with async LoadAsync, a synchronous read-only string map
 * from Get, and Invalidate.
 */
namespace CalsaBex.ClaudeHelper.AI.BuiltInSkills;

public interface IHeroBuiltInSkillSettings
{
    IReadOnlyDictionary<string, string> Get(string heroId);
    Task LoadAsync(string heroId, CancellationToken cancellationToken = default);
    void Invalidate(string heroId);
}
