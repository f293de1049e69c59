/*
 * Builds and normalizes dotted script keys such as "proposal.generate" for proposal stages, auto
 * tasks and prompts. Normalization trims and lowercases a key, and IsPromptScriptKey tests the
 * prefix with an ordinal comparison. ResolveAutoTaskScriptKey takes an explicit requested key
 * first. Otherwise it derives a scenario from the prompt id and maps it to a fixed auto-task key,
 * to the backend preset when the scenario is empty, or to a prompt key.
 */
namespace CalsaBex.Orleans;

public static class HeroDungeonCatalog
{
	public const string ProposalGroup = "proposal";
	public const string ProposalGenerate = "proposal.generate";
	public const string ProposalExecute = "proposal.execute";
	public const string ProposalArchive = "proposal.archive";
	public const string AutoTaskGroup = "autotask";
	public const string AutoTaskAutoComposeCommit = "autotask.auto-compose-commit";
	public const string AutoTaskResearchInvestigation = "autotask.research-investigation";
	public const string AutoTaskLast30days = "autotask.last30days";
	public const string AutoTaskBackendPreset = "autotask.backend-preset";
	public const string PromptGroup = "prompt";

	/// <summary>
	/// Maps each of the three stages to its key and throws ArgumentOutOfRangeException for any
	/// other enum value.
	/// </summary>
	public static string GetStageScriptKey(ProposalStageExecutorKey stageKey)
	{
		return stageKey switch
		{
			ProposalStageExecutorKey.Generate => ProposalGenerate,
			ProposalStageExecutorKey.Execute => ProposalExecute,
			ProposalStageExecutorKey.Archive => ProposalArchive,
			_ => throw new System.ArgumentOutOfRangeException(nameof(stageKey), stageKey, null)
		};
	}

	public static string NormalizeScriptKey(string scriptKey)
	{
		if (string.IsNullOrWhiteSpace(scriptKey))
			throw new System.ArgumentException("scriptKey is required.", nameof(scriptKey));

		return scriptKey.Trim().ToLowerInvariant();
	}

	public static bool IsPromptScriptKey(string scriptKey)
	{
		var normalized = NormalizeScriptKey(scriptKey);
		return normalized.StartsWith(PromptGroup + ".", System.StringComparison.Ordinal);
	}

	public static string BuildPromptScriptKey(string scenario)
	{
		if (string.IsNullOrWhiteSpace(scenario))
			throw new System.ArgumentException("scenario is required.", nameof(scenario));

		return $"{PromptGroup}.{scenario.Trim().ToLowerInvariant()}";
	}

	/// <summary>
	/// Returns the lowercased text before the first dot, so " Auto-Compose-Commit.v2 " gives
	/// "auto-compose-commit". A null or blank id gives "". An id with no dot, or with a dot at
	/// index 0, is returned whole after trimming.
	/// </summary>
	public static string GetScenarioFromPromptId(string? promptId)
	{
		var normalized = (promptId ?? string.Empty).Trim().ToLowerInvariant();
		if (string.IsNullOrWhiteSpace(normalized))
			return string.Empty;

		var separatorIndex = normalized.IndexOf('.');
		if (separatorIndex <= 0)
			return normalized;

		return normalized[..separatorIndex];
	}

	/// <summary>
	/// A non-blank requested key wins over the prompt id and is only normalized, not checked
	/// against the known keys. An unknown scenario such as "foo" becomes "prompt.foo".
	/// </summary>
	public static string ResolveAutoTaskScriptKey(string? promptId, string? requestedScriptKey = null)
	{
		if (!string.IsNullOrWhiteSpace(requestedScriptKey))
			return NormalizeScriptKey(requestedScriptKey);

		var scenario = GetScenarioFromPromptId(promptId);
		return scenario switch
		{
			"auto-compose-commit" => AutoTaskAutoComposeCommit,
			"research-investigation" => AutoTaskResearchInvestigation,
			"" => AutoTaskBackendPreset,
			_ => BuildPromptScriptKey(scenario)
		};
	}
}
