/*
 * A record pairing a resolved chat hero id and executor type with an optional summary.
 */
using Orleans;
using Microsoft.Extensions.Logging;
using OrleansConcurrency = Orleans.Concurrency;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using CalsaBex.Models;
using CalsaBex.Orleans.Models;

namespace CalsaBex.Orleans;

internal sealed record ResolvedChatHero(
    string HeroId,
    AIProviderType ExecutorType,
    ChatHeroSummaryDto? Summary);
