/*
 * Builds the planning-direction instruction block. It keeps the enabled directions that are not
 * superseded, reads each one's fragment through the reader, and joins them under a header in the
 * locale's language, one per line. If no direction remains, it returns an empty string.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.ClaudeHelper.Prompts;

public sealed class PlanningDirectionInstructionRenderer
{
    private readonly PlanningDirectionFragmentReader _fragmentReader;

    public PlanningDirectionInstructionRenderer(PlanningDirectionFragmentReader fragmentReader)
    {
        _fragmentReader = fragmentReader;
    }

    public string Render(IEnumerable<ProposalPlanningDirectionState> directions, string? locale)
    {
        // Materialized once because the supersession check scans the whole set again for every
        // enabled id.
        var directionStates = directions.ToArray();
        var enabledDirectionIds = directionStates
            .Where(direction => direction.Enabled)
            .Select(direction => direction.Id)
            .Where(directionId => !IsSupersededByEnabledDirection(directionStates, directionId))
            .ToArray();
        if (enabledDirectionIds.Length == 0)
        {
            return string.Empty;
        }

        // Reader exceptions for a missing or empty fragment propagate, so one bad fragment fails
        // the whole render.
        var fragments = enabledDirectionIds.Select(directionId => _fragmentReader.Read(directionId, locale)).ToArray();
        var header = ProposalPlanningDirections.IsChineseLocale(locale)
            ? "本次生成启用以下规划方向："
            : "Apply the following planning directions for this generation run:";

        // Output keeps input order; two fragments give three lines: header, first fragment, second
        // fragment.
        return string.Join(Environment.NewLine, [header, .. fragments]);
    }

    /// <summary>
    /// Only "prototype" can be superseded: it is dropped when "enhanced-visualization" is also
    /// enabled, with both ids compared case-insensitively; every other id is kept.
    /// </summary>
    private static bool IsSupersededByEnabledDirection(
        IEnumerable<ProposalPlanningDirectionState> directions,
        string directionId)
    {
        if (string.Equals(directionId, "prototype", StringComparison.OrdinalIgnoreCase))
        {
            return directions.Any(direction =>
                direction.Enabled &&
                string.Equals(direction.Id, "enhanced-visualization", StringComparison.OrdinalIgnoreCase));
        }

        return false;
    }
}
