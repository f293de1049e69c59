/*
 * Holds the Orleans-serializable record of one hero progression execution: its message id,
 * completion time, experience amounts, source and optional adventure details. Clone builds a
 * separate copy that shares no dictionary with the original.
 */
using System;
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.DomainServices;

[GenerateSerializer]
public sealed class HeroProgressionPendingExecution
{
	/// <summary>
	/// The Id values identify each member on the Orleans wire, so changing or reusing one breaks
	/// reading data serialized with the old numbering.
	/// </summary>
	[Id(0)]
	public required string ExecutionMessageId { get; init; }

	[Id(1)]
	public DateTime CompletedAtUtc { get; init; }

	[Id(2)]
	public long BaseGrantedExperience { get; init; }

	[Id(3)]
	public HeroProgressionSourceType SourceType { get; init; }

	[Id(4)]
	public string SourceIdentity { get; init; } = null!;

	[Id(5)]
	public long? ConsumedPowerM { get; init; }

	[Id(6)]
	public string? AdventureRunId { get; init; }

	[Id(7)]
	public string? AdventurePluginId { get; init; }

	[Id(8)]
	public string? AdventureSceneId { get; init; }

	[Id(9)]
	public string? AdventureOutcomeFlavorId { get; init; }

	[Id(10)]
	public string? AdventureResultTier { get; init; }

	[Id(11)]
	public string? AdventureCompletionKey { get; init; }

	[Id(12)]
	public Dictionary<string, string>? AdventureTextArgs { get; init; }

	[Id(13)]
	public long RequestedBaseExperience { get; init; }

	/// <summary>
	/// Copies each member as is, except the text arguments, which get their own dictionary.
	/// </summary>
	public HeroProgressionPendingExecution Clone()
	{
		// A null or empty AdventureTextArgs becomes null in the copy. Otherwise its entries go
		// into a new dictionary that ignores key case, so lookups for "Name" and "name" find the
		// same entry.
		return new HeroProgressionPendingExecution
		{
			ExecutionMessageId = ExecutionMessageId,
			CompletedAtUtc = CompletedAtUtc,
			BaseGrantedExperience = BaseGrantedExperience,
			SourceType = SourceType,
			SourceIdentity = SourceIdentity,
			ConsumedPowerM = ConsumedPowerM,
			AdventureRunId = AdventureRunId,
			AdventurePluginId = AdventurePluginId,
			AdventureSceneId = AdventureSceneId,
			AdventureOutcomeFlavorId = AdventureOutcomeFlavorId,
			AdventureResultTier = AdventureResultTier,
			AdventureCompletionKey = AdventureCompletionKey,
			AdventureTextArgs = AdventureTextArgs?.Count > 0
				? new Dictionary<string, string>(AdventureTextArgs, StringComparer.OrdinalIgnoreCase)
				: null,
			RequestedBaseExperience = RequestedBaseExperience
		};
	}
}
