/*
 * A record holding a hero id, name, icon and executor type used as an override for a proposal
 * stage.
 */
using Orleans;
using Microsoft.Extensions.Logging;
using OrleansConcurrency = Orleans.Concurrency;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using CalsaBex.Models;
using CalsaBex.Orleans.Models;

namespace CalsaBex.Orleans;

internal sealed record ProposalStageHeroOverride(
    string HeroId,
    string HeroName,
    string HeroIcon,
    AIProviderType ExecutorType);
