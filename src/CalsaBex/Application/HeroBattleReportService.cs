/*
 * Assembles the daily hero battle report for one local date by combining enabled heroes with their
 * per-day execution stats, quavazo balance history, archived achievements, grain-recorded platform
 * activity, the project list and the global counters. GetDailyHeroBattleReportAsync resolves the
 * UTC range of the date and of the day before, starts the previous-day read, gathers the
 * current-day data, then ranks and grades heroes and maps everything into DTOs. The previous-day
 * read, the project list and the global counters each fall back to empty or zeroed values on
 * failure and log a warning, while cancellation still propagates. Failures in the other
 * current-day reads reach the caller. Grain activity is optional: without a grain factory every
 * activity count is zero.
 */
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using CalsaBex.DomainServices;
using CalsaBex.Orleans;
using Microsoft.Extensions.Logging;
using Orleans;

namespace CalsaBex.Application
{
    /// <summary>
    /// Builds the hero battle report from the platform's own data only (heroes, achievements,
    /// quavazo, global counters, and grain activity) — no session history involvement.
    /// </summary>
    public class HeroBattleReportService : IHeroBattleReportService
    {
        /// <summary>
        /// Caps the TopProjects list; activity rows beyond the first five are still counted in the
        /// ActivityShare denominator.
        /// </summary>
        private const int TopProjectLimit = 5;

        private readonly IAchievementReportArchiveReader _achievementReportArchiveReader;
        private readonly IHeroBattleReportReader _heroBattleReportReader;
        private readonly IHeroRepository _heroRepository;
        private readonly IQuavazoStatisticsRepository _quavazoStatisticsRepository;
        private readonly IProjectRepository _projectRepository;
        private readonly IGlobalCounterAppService _globalCounterAppService;
        private readonly ILogger<HeroBattleReportService> _logger;
        /// <summary>
        /// May be null; ReadActivitySummaryAsync then returns an empty summary, so activity counts,
        /// project activity rows and highlight sessions come out zero or empty.
        /// </summary>
        private readonly IGrainFactory _grainFactory;
        /// <summary>
        /// Used only for the local-day boundaries; GeneratedAtUtc is taken from DateTime.UtcNow,
        /// not from this provider.
        /// </summary>
        private readonly TimeProvider _timeProvider;

        /// <summary>
        /// The grain factory and time provider default to null so the service can be built without
        /// them; the time provider is replaced below and the grain factory is checked at each use.
        /// </summary>
        public HeroBattleReportService(
            IHeroRepository heroRepository,
            IAchievementReportArchiveReader achievementReportArchiveReader,
            IHeroBattleReportReader heroBattleReportReader,
            IQuavazoStatisticsRepository quavazoStatisticsRepository,
            IProjectRepository projectRepository,
            IGlobalCounterAppService globalCounterAppService,
            ILogger<HeroBattleReportService> logger,
            IGrainFactory grainFactory = null!,
            TimeProvider timeProvider = null!)
        {
            _heroRepository = heroRepository;
            _achievementReportArchiveReader = achievementReportArchiveReader;
            _heroBattleReportReader = heroBattleReportReader;
            _quavazoStatisticsRepository = quavazoStatisticsRepository;
            _projectRepository = projectRepository;
            _globalCounterAppService = globalCounterAppService;
            _logger = logger;
            _grainFactory = grainFactory;
            // Falls back to the system clock so LocalDayBoundary always receives a provider.
            _timeProvider = timeProvider ?? TimeProvider.System;
        }

        /// <inheritdoc />
        public async Task<HeroBattleReportDto> GetDailyHeroBattleReportAsync(
            DateOnly reportDate,
            CancellationToken cancellationToken = default)
        {
            // Stamped once and reused both for GeneratedAtUtc and as the fallback as-of time of
            // the project profile, so the two agree.
            var generatedAtUtc = DateTime.UtcNow;
            var localDays = CalsaBex.Models.LocalDayBoundary.FromTimeProvider(_timeProvider);
            // Turns the report date into a UTC start/end pair; every current-day query below uses
            // this same pair, and CoveredStartUtc and CoveredEndUtc echo it.
            var (rangeStartUtc, rangeEndUtc) = localDays.GetDayRangeUtc(reportDate);
            // The previous day is derived from the date rather than by shifting the UTC range, so
            // its range comes from the same boundary logic.
            var previousDate = reportDate.AddDays(-1);
            var (previousRangeStartUtc, previousRangeEndUtc) =
                localDays.GetDayRangeUtc(previousDate);

            // Disabled heroes are dropped here and never appear in rankings, totals, executor
            // groups or previous-day totals, even when stats exist for them.
            var heroes = await _heroRepository.GetListAsync();
            var enabledHeroes = heroes
                .Where(hero => hero.IsEnabled)
                .ToList();

            // The previous day is read in parallel with the current day; it exists only to feed
            // the over-day-over-day comparison, so a failed read must never fail the report.
            var previousDayTask = ReadPreviousDayAsync(
                previousDate, previousRangeStartUtc, previousRangeEndUtc, enabledHeroes, cancellationToken);

            // Stats may include ids of heroes that are disabled or absent; those entries are
            // simply never looked up.
            var dailyStats = await _heroBattleReportReader.GetDailyHeroStatsAsync(
                rangeStartUtc,
                rangeEndUtc,
                cancellationToken);
            // Keys are matched case-insensitively against hero.Id.ToString(); two rows with the
            // same id in any casing make ToDictionary throw, which fails the report.
            var statsByHeroId = dailyStats.ToDictionary(
                item => item.HeroId,
                StringComparer.OrdinalIgnoreCase);

            // The day's quavazo balances, with gaps filled forward; its NetChange feeds both the
            // quavazo section and the comparison.
            var quavazoRangeData = await QuavazoStatisticsRangeReportBuilder.BuildAsync(
                _quavazoStatisticsRepository,
                rangeStartUtc,
                rangeEndUtc,
                fillGapsForwardFromLatestBefore: true,
                cancellationToken);
            // Achievements are read by date rather than by UTC range and are placed in the report
            // unchanged.
            var achievementSummary = await _achievementReportArchiveReader.GetAsync(
                reportDate,
                cancellationToken);

            // Grain activity is the report's platform track record; it is awaited here
            // (not in parallel with the hero queries) because it also feeds the project ranking.
            var activitySummary = await ReadActivitySummaryAsync(rangeStartUtc, rangeEndUtc);
            // Needs the activity summary for its per-project rows, so it can only run after the
            // grain query.
            var projects = await BuildProjectsAsync(
                activitySummary,
                generatedAtUtc,
                cancellationToken);

            // ReadPreviousDayAsync turns every failure except cancellation into
            // PreviousDayTotals.Unavailable, so this await throws only on cancellation.
            var previous = await previousDayTask;

            // Active heroes always sort ahead of idle ones. Within each group, ties on score fall
            // to tool calls, tokens and duration (all descending), then configured SortOrder
            // ascending, and finally the name ignoring case. Idle heroes all score zero, so they
            // are ordered by whatever stats they carry, then by SortOrder and name.
            var rankedHeroes = enabledHeroes
                .Select(hero => BuildRankedHero(hero, statsByHeroId))
                .OrderByDescending(hero => hero.IsActive)
                .ThenByDescending(hero => hero.Dto.BattleScore)
                .ThenByDescending(hero => hero.Dto.ToolCallCount)
                .ThenByDescending(hero => hero.Dto.TotalTokens)
                .ThenByDescending(hero => hero.Dto.TotalDurationMs)
                .ThenBy(hero => hero.SortOrder)
                .ThenBy(hero => hero.Dto.HeroName, StringComparer.OrdinalIgnoreCase)
                .ToList();

            var activeHeroCount = rankedHeroes.Count(hero => hero.IsActive);

            // Ranks are 1-based positions in the sorted list. Because active heroes sort first,
            // they hold ranks 1 through activeHeroCount, which the percentage cut-offs in
            // ResolveGrade are measured against; idle heroes take later ranks and the grade
            // standby.
            for (var index = 0; index < rankedHeroes.Count; index++)
            {
                var hero = rankedHeroes[index].Dto;
                hero.Rank = index + 1;
                hero.Grade = ResolveGrade(hero.Status, hero.Rank, activeHeroCount);
            }

            var heroDtos = rankedHeroes.Select(hero => hero.Dto).ToList();
            // Takes the first active hero in rank order, which is the rank-1 hero whenever anyone
            // was active. It is null when every hero is idle, which leaves Mvp null.
            var mvp = heroDtos.FirstOrDefault(hero =>
                string.Equals(hero.Status, "active", StringComparison.Ordinal));

            // Totals cover enabled heroes only, matching how ReadPreviousDayAsync sums the
            // previous day, so the deltas compare like with like.
            var totalExecutions = heroDtos.Sum(hero => hero.ExecutionCount);
            var totalToolCalls = heroDtos.Sum(hero => hero.ToolCallCount);
            var totalTokens = heroDtos.Sum(hero => hero.TotalTokens);
            var quavazoNetChange = quavazoRangeData.Summary.NetChange;

            _logger.LogInformation(
                "Built hero battle report for {ReportDate}: {TotalHeroes} enabled heroes, {ActiveHeroes} active heroes",
                reportDate,
                heroDtos.Count,
                activeHeroCount);

            // Each comparison metric holds the previous value and current minus previous. When the
            // previous day is unavailable its values are zero, so Delta equals the current value;
            // HasPreviousDay tells readers whether the deltas reflect a real previous day.
            return new HeroBattleReportDto
            {
                ReportDate = CalsaBex.Models.LocalDayBoundary.FormatDateKey(reportDate),
                GeneratedAtUtc = generatedAtUtc,
                TimeZoneId = localDays.TimeZoneId,
                CoveredStartUtc = rangeStartUtc,
                CoveredEndUtc = rangeEndUtc,
                Summary = new HeroBattleReportSummaryDto
                {
                    TotalHeroCount = heroDtos.Count,
                    ActiveHeroCount = activeHeroCount,
                    TotalBattleScore = heroDtos.Sum(hero => hero.BattleScore),
                    TotalToolCalls = totalToolCalls,
                    TotalTokens = totalTokens,
                    TotalDurationMs = heroDtos.Sum(hero => hero.TotalDurationMs),
                    InputTokens = heroDtos.Sum(hero => hero.InputTokens),
                    CacheInputTokens = heroDtos.Sum(hero => hero.CacheInputTokens),
                    OutputTokens = heroDtos.Sum(hero => hero.OutputTokens),
                    CacheOutputTokens = heroDtos.Sum(hero => hero.CacheOutputTokens),
                    Mvp = mvp is null ? null : BuildMvpDto(mvp)
                },
                Achievements = achievementSummary,
                Quavazo = BuildQuavazoDto(quavazoRangeData),
                ActivitySummary = BuildActivitySummaryDto(activitySummary),
                Comparison = new HeroBattleReportComparisonDto
                {
                    HasPreviousDay = previous.HasData,
                    PreviousDate = CalsaBex.Models.LocalDayBoundary.FormatDateKey(previousDate),
                    ActiveHeroCount = CreateComparisonMetric(activeHeroCount, previous.ActiveHeroCount),
                    ExecutionCount = CreateComparisonMetric(totalExecutions, previous.ExecutionCount),
                    ToolCallCount = CreateComparisonMetric(totalToolCalls, previous.ToolCallCount),
                    TotalTokens = CreateComparisonMetric(totalTokens, previous.TotalTokens),
                    SessionCreatedCount = CreateComparisonMetric(
                        activitySummary.SessionCreatedCount,
                        previous.SessionCreatedCount),
                    ProposalCount = CreateComparisonMetric(activitySummary.ProposalCount, previous.ProposalCount),
                    QuavazoNetChange = CreateComparisonMetric(
                        quavazoNetChange,
                        previous.QuavazoNetChange)
                },
                Executors = BuildExecutors(heroDtos),
                Projects = projects,
                Heroes = heroDtos
            };
        }

        /// <summary>
        /// Reads the platform-wide activity summary for the range. When no grain factory is
        /// available, an empty (all-zero) summary is returned.
        /// </summary>
        private async Task<HistoricalTimelineDailyActivitySummary> ReadActivitySummaryAsync(
            DateTime rangeStartUtc,
            DateTime rangeEndUtc)
        {
            // Checked on every call, for both the current and the previous day.
            if (_grainFactory is null)
            {
                return new HistoricalTimelineDailyActivitySummary();
            }

            // The grain query takes no cancellation token, so cancellation is not passed through
            // to it.
            return await _grainFactory
                .GetHistoricalTimelineGrain()
                .QueryDailyActivitySummaryAsync(rangeStartUtc, rangeEndUtc);
        }

        /// <summary>
        /// Reads the previous day's totals that feed the over-day-over-day comparison.
        /// Any read failure collapses to an unavailable previous day instead of failing the report.
        /// </summary>
        private async Task<PreviousDayTotals> ReadPreviousDayAsync(
            DateOnly previousDate,
            DateTime previousRangeStartUtc,
            DateTime previousRangeEndUtc,
            IReadOnlyCollection<Hero> enabledHeroes,
            CancellationToken cancellationToken)
        {
            // Repeats the current-day reads for the previous range inside one try block, so any
            // single failing source discards the whole previous day.
            try
            {
                var previousStats = await _heroBattleReportReader.GetDailyHeroStatsAsync(
                    previousRangeStartUtc,
                    previousRangeEndUtc,
                    cancellationToken);
                // A duplicate hero id here throws inside the try, which makes the previous day
                // unavailable instead of failing the report.
                var previousStatsByHeroId = previousStats.ToDictionary(
                    item => item.HeroId,
                    StringComparer.OrdinalIgnoreCase);

                var previousQuavazo = await QuavazoStatisticsRangeReportBuilder.BuildAsync(
                    _quavazoStatisticsRepository,
                    previousRangeStartUtc,
                    previousRangeEndUtc,
                    fillGapsForwardFromLatestBefore: true,
                    cancellationToken);

                var previousActivity = await ReadActivitySummaryAsync(
                    previousRangeStartUtc,
                    previousRangeEndUtc);

                // Only heroes enabled now are counted, even if others ran on the previous day.
                // GetValueOrDefault yields null for heroes without stats, and OfType drops those
                // nulls.
                var previousEnabledStats = enabledHeroes
                    .Select(hero => previousStatsByHeroId.GetValueOrDefault(hero.Id.ToString()))
                    .OfType<HeroDailyExecutionStats>()
                    .ToList();
                var previousExecutionCount = previousEnabledStats.Sum(stats => stats.ExecutionCount);
                // Adds session creations to the proposal and assistance event counters. This total
                // only decides HasData; the ProposalCount reported for the previous day comes from
                // the summary's own ProposalCount.
                var previousProposalCount = previousActivity.SessionCreatedCount
                    + previousActivity.ProposalGeneratedCount
                    + previousActivity.ProposalExecutedCount
                    + previousActivity.ProposalArchivedCount
                    + previousActivity.AssistanceCompletedCount
                    + previousActivity.AssistanceFailedCount;

                // The previous day counts as present if any source recorded something: executions,
                // timeline activity, or quavazo history. A day with only point changes still
                // shows a comparison.
                return new PreviousDayTotals(
                    HasData: previousExecutionCount > 0
                        || previousProposalCount > 0
                        || previousQuavazo.HasRecordedHistory,
                    ActiveHeroCount: previousEnabledStats
                        .Count(stats => stats.ExecutionCount > 0),
                    ExecutionCount: previousExecutionCount,
                    ToolCallCount: previousEnabledStats.Sum(stats => stats.ToolCallCount),
                    TotalTokens: previousEnabledStats.Sum(stats => stats.TotalTokens),
                    SessionCreatedCount: previousActivity.SessionCreatedCount,
                    ProposalCount: previousActivity.ProposalCount,
                    QuavazoNetChange: previousQuavazo.Summary.NetChange);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Cancellation is excluded by the filter above and propagates; any other exception
                // is logged here and replaced.
                _logger.LogWarning(
                    ex,
                    "Failed to read the previous day for the hero battle report on {PreviousDate}; comparison is omitted",
                    previousDate);
                return PreviousDayTotals.Unavailable;
            }
        }

        /// <summary>
        /// Projects the day's grain activity into the project section of the report: totals,
        /// the top-5 most-active projects, and the global project profile.
        /// </summary>
        private async Task<HeroBattleReportProjectsDto> BuildProjectsAsync(
            HistoricalTimelineDailyActivitySummary summary,
            DateTime generatedAtUtc,
            CancellationToken cancellationToken)
        {
            // After a failed read the list is empty, so TotalProjectCount is zero and names come
            // from the activity rows.
            var projectList = await ReadProjectListAsync();
            // Keys are the project ids formatted with "D" and are looked up case-insensitively
            // against each activity's ProjectId string; a repeated id makes ToDictionary throw
            // outside any catch.
            var namesByProjectId = projectList.ToDictionary(
                project => project.Id.Value.ToString("D"),
                project => project.Name,
                StringComparer.OrdinalIgnoreCase);
            // A null activity list is treated as empty.
            var activities =
                summary.ProjectActivities ?? Array.Empty<HistoricalTimelineProjectActivity>();
            // This is the denominator for ActivityShare and is summed over all rows, not just the
            // top five, so the listed shares can total less than 1. For example, rows of 6, 3 and
            // 1 give a total of 10 and shares of 0.6, 0.3 and 0.1. A zero total yields a share of
            // 0 instead of a division by zero.
            var attributedActivityCount = activities.Sum(item => item.ActivityCount);

            // Take keeps the first five rows in the order the grain returned them; no sorting
            // happens here.
            return new HeroBattleReportProjectsDto
            {
                TotalProjectCount = projectList.Count,
                ActiveProjectCount = summary.ActiveProjectCount,
                NewProjectCount = summary.NewProjectCount,
                TopProjects = activities
                    .Take(TopProjectLimit)
                    .Select(item => new HeroBattleReportProjectActivityDto
                    {
                        ProjectId = item.ProjectId,
                        Name = ResolveProjectName(item, namesByProjectId),
                        ActivityCount = item.ActivityCount,
                        SessionCreatedCount = item.SessionCreatedCount,
                        ProposalCount = item.ProposalCount,
                        AssistanceCompletedCount = item.AssistanceCompletedCount,
                        AssistanceFailedCount = item.AssistanceFailedCount,
                        ActivityShare = attributedActivityCount == 0
                            ? 0d
                            : (double)item.ActivityCount / attributedActivityCount
                    })
                    .ToList(),
                Profile = await BuildProjectProfileAsync(generatedAtUtc, cancellationToken)
            };
        }

        /// <summary>
        /// Reads the project list used to name activity rows. A failure falls back to the names
        /// carried in the grain activity itself instead of failing the report.
        /// </summary>
        private async Task<List<Project>> ReadProjectListAsync()
        {
            try
            {
                return await _projectRepository.GetListAsync();
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogWarning(
                    ex,
                    "Failed to read the project list for the hero battle report; project names fall back to event metadata");
                // An empty list keeps the report going; ResolveProjectName then uses the names
                // carried by the activity rows.
                return [];
            }
        }

        /// <summary>
        /// Snapshots the global project lifetime counters. A failure yields a profile without data
        /// instead of failing the report.
        /// </summary>
        private async Task<HeroBattleReportProjectProfileDto> BuildProjectProfileAsync(
            DateTime generatedAtUtc,
            CancellationToken cancellationToken)
        {
            try
            {
                // HasData below is set to true once the snapshot is read, even if all of its
                // counters are zero.
                var snapshot = await _globalCounterAppService.GetSnapshotAsync(cancellationToken);
                // AsOfUtc uses the snapshot's last update and falls back to the report's
                // generation time when the snapshot has none.
                return new HeroBattleReportProjectProfileDto
                {
                    HasData = true,
                    ProjectCreatedCount = snapshot.ProjectCreatedCount,
                    SessionCreatedCount = snapshot.SessionCreatedCount,
                    ProposalGeneratedCount = snapshot.ProposalGeneratedCount,
                    ProposalExecutedCount = snapshot.ProposalExecutedCount,
                    TokenTotal = snapshot.TokenTotal,
                    AsOfUtc = snapshot.LastUpdatedUtc ?? generatedAtUtc
                };
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogWarning(
                    ex,
                    "Failed to read the global counters for the hero battle report project profile");
                // Counters stay at their defaults; HasData false is what marks them as absent.
                return new HeroBattleReportProjectProfileDto
                {
                    HasData = false,
                    AsOfUtc = generatedAtUtc
                };
            }
        }

        /// <summary>
        /// Resolves a display name for an activity row: the authoritative project record wins,
        /// the name carried in the grain activity is the fallback, null means unknown.
        /// </summary>
        private static string? ResolveProjectName(
            HistoricalTimelineProjectActivity activity,
            IReadOnlyDictionary<string, string> namesByProjectId)
        {
            // A project record with a blank name does not win, so the lookup falls through to the
            // activity's own name.
            if (namesByProjectId.TryGetValue(activity.ProjectId, out var resolvedName)
                && !string.IsNullOrWhiteSpace(resolvedName))
            {
                return resolvedName;
            }

            // Blank activity names become null rather than empty or whitespace text.
            return string.IsNullOrWhiteSpace(activity.ProjectName) ? null : activity.ProjectName;
        }

        /// <summary>
        /// Current is not stored, only Previous and Delta = current - previous. For example, 12
        /// tool calls today against 9 yesterday gives Previous 9 and Delta 3, and a drop gives a
        /// negative Delta. Int counts widen to long on the way in.
        /// </summary>
        private static HeroBattleReportComparisonMetricDto CreateComparisonMetric(
            long current,
            long previous)
        {
            return new HeroBattleReportComparisonMetricDto
            {
                Previous = previous,
                Delta = current - previous
            };
        }

        private static List<HeroBattleReportExecutorDto> BuildExecutors(
            IEnumerable<HeroBattleReportHeroDto> heroes)
        {
            // Groups by the executor type string with exact, case-sensitive matching, so each
            // distinct text is one row. Rows are ordered by execution count, then by tokens (both
            // descending), then by type name.
            return heroes
                .GroupBy(hero => hero.ExecutorType, StringComparer.Ordinal)
                .Select(group => new HeroBattleReportExecutorDto
                {
                    ExecutorType = group.Key,
                    HeroCount = group.Count(),
                    ActiveHeroCount = group.Count(hero => string.Equals(hero.Status, "active", StringComparison.Ordinal)),
                    ExecutionCount = group.Sum(hero => hero.ExecutionCount),
                    ToolCallCount = group.Sum(hero => hero.ToolCallCount),
                    TotalTokens = group.Sum(hero => hero.TotalTokens),
                    TotalDurationMs = group.Sum(hero => hero.TotalDurationMs)
                })
                .OrderByDescending(item => item.ExecutionCount)
                .ThenByDescending(item => item.TotalTokens)
                .ThenBy(item => item.ExecutorType, StringComparer.Ordinal)
                .ToList();
        }

        private static HeroBattleReportActivitySummaryDto BuildActivitySummaryDto(
            HistoricalTimelineDailyActivitySummary? summary)
        {
            // Accepts null and treats it like an all-zero summary; a null highlight list likewise
            // becomes an empty list.
            summary ??= new HistoricalTimelineDailyActivitySummary();

            return new HeroBattleReportActivitySummaryDto
            {
                SessionCreatedCount = summary.SessionCreatedCount,
                ChatSessionCreatedCount = summary.ChatSessionCreatedCount,
                ProposalSessionCreatedCount = summary.ProposalSessionCreatedCount,
                ProposalCount = summary.ProposalCount,
                ProposalGeneratedCount = summary.ProposalGeneratedCount,
                ProposalExecutedCount = summary.ProposalExecutedCount,
                ProposalArchivedCount = summary.ProposalArchivedCount,
                AssistanceCompletedCount = summary.AssistanceCompletedCount,
                AssistanceFailedCount = summary.AssistanceFailedCount,
                HighlightSessions = (summary.HighlightSessions
                    ?? Array.Empty<HistoricalTimelineHighlightSession>())
                    .Select(item => new HeroBattleReportHighlightSessionDto
                    {
                        SessionId = item.SessionId,
                        Title = item.Title,
                        SessionCode = item.SessionCode,
                        SessionType = item.SessionType,
                        ProposalName = item.ProposalName,
                        ActivityCount = item.ActivityCount,
                        CompletedAssistanceCount = item.CompletedAssistanceCount,
                        ProposalExecutedCount = item.ProposalExecutedCount,
                        LastActivityAtUtc = item.LastActivityAtUtc
                    })
                    .ToList()
            };
        }

        private static RankedHero BuildRankedHero(
            Hero hero,
            IReadOnlyDictionary<string, HeroDailyExecutionStats> statsByHeroId)
        {
            // This string must match the HeroId keys from the stats reader, apart from letter
            // case.
            var heroId = hero.Id.ToString();
            statsByHeroId.TryGetValue(heroId, out var stats);

            // A hero counts as active only with at least one execution. A stats row with zero
            // executions still leaves the hero idle with a score of 0, though its other counters
            // are still copied into the DTO.
            var isActive = stats is not null && stats.ExecutionCount > 0;
            // isActive already implies that stats is non-null, so the score is computed only for
            // heroes that have stats.
            var battleScore = isActive ? ComputeBattleScore(stats!) : 0;

            return new RankedHero(
                new HeroBattleReportHeroDto
                {
                    HeroId = hero.Id.ToString(),
                    HeroName = hero.Name,
                    HeroIcon = hero.Icon,
                    ExecutorType = hero.ExecutorType.ToString(),
                    Model = hero.Model,
                    Description = hero.Description,
                    Status = isActive ? "active" : "idle",
                    BattleScore = battleScore,
                    ExecutionCount = stats?.ExecutionCount ?? 0,
                    ToolCallCount = stats?.ToolCallCount ?? 0,
                    InputTokens = stats?.InputTokens ?? 0,
                    CacheInputTokens = stats?.CacheInputTokens ?? 0,
                    OutputTokens = stats?.OutputTokens ?? 0,
                    CacheOutputTokens = stats?.CacheOutputTokens ?? 0,
                    TotalTokens = stats?.TotalTokens ?? 0,
                    TotalDurationMs = stats?.TotalDurationMs ?? 0,
                    LastCompletedAtUtc = stats?.LastCompletedAtUtc
                },
                hero.SortOrder,
                isActive);
        }

        /// <summary>
        /// Copies Rank and Grade from the hero, so it must run after the ranking loop has set them.
        /// </summary>
        private static HeroBattleReportMvpDto BuildMvpDto(HeroBattleReportHeroDto hero)
        {
            return new HeroBattleReportMvpDto
            {
                HeroId = hero.HeroId,
                HeroName = hero.HeroName,
                HeroIcon = hero.HeroIcon,
                ExecutorType = hero.ExecutorType,
                Model = hero.Model,
                Rank = hero.Rank,
                BattleScore = hero.BattleScore,
                Grade = hero.Grade,
                ExecutionCount = hero.ExecutionCount,
                ToolCallCount = hero.ToolCallCount,
                TotalTokens = hero.TotalTokens,
                TotalDurationMs = hero.TotalDurationMs
            };
        }

        /// <summary>
        /// A direct projection of the quavazo range data; each series point keeps its IsFilled
        /// flag, and HasFilledGaps and HasRecordedHistory pass through unchanged.
        /// </summary>
        private static HeroBattleReportQuavazoDto BuildQuavazoDto(
            QuavazoStatisticsRangeReportData rangeData)
        {
            return new HeroBattleReportQuavazoDto
            {
                RangeStartUtc = rangeData.RangeStartUtc,
                RangeEndUtc = rangeData.RangeEndUtc,
                BucketMinutes = rangeData.BucketMinutes,
                HasFilledGaps = rangeData.HasFilledGaps,
                HasRecordedHistory = rangeData.HasRecordedHistory,
                CurrentPublicBalance = rangeData.Summary.CurrentPublicBalance,
                CurrentTotalBalance = rangeData.Summary.CurrentTotalBalance,
                CurrentAccumulatedTotalBalance = rangeData.Summary.CurrentAccumulatedTotalBalance,
                NetChange = rangeData.Summary.NetChange,
                LastUpdatedAtUtc = rangeData.Summary.LastUpdatedAtUtc,
                PublicSeries = rangeData.PublicSeries
                    .Select(point => new HeroBattleReportQuavazoPointDto
                    {
                        BucketMinuteUtc = point.BucketMinuteUtc,
                        Balance = point.Balance,
                        TotalBalance = point.TotalBalance,
                        AccumulatedTotalBalance = point.AccumulatedTotalBalance,
                        IsFilled = point.IsFilled
                    })
                    .ToList()
            };
        }

        /// <summary>
        /// Weights are 120 points per execution, 12 per tool call, 1 per 200 tokens and 6 per
        /// minute of duration. For example, 3 executions, 10 tool calls, 5,000 tokens and 120,000
        /// ms give 360 + 120 + 25 + 12 = 517. It is called only for active heroes.
        /// </summary>
        private static int ComputeBattleScore(HeroDailyExecutionStats stats)
        {
            var tokenFactor = stats.TotalTokens / 200d;
            var durationFactor = stats.TotalDurationMs / 60000d;
            var score = (stats.ExecutionCount * 120d)
                + (stats.ToolCallCount * 12d)
                + tokenFactor
                + (durationFactor * 6d);
            // Halves round away from zero, so 516.5 becomes 517 rather than the 516 that banker's
            // rounding would give.
            return (int)Math.Round(score, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// With 10 active heroes, A covers ranks up to max(2, ceil(3.4)) = 4 and B up to max(3,
        /// ceil(6.7)) = 7, so rank 1 is S, ranks 2-4 are A, 5-7 are B and 8-10 are C. Because of
        /// the floors of 2 and 3, rank 2 is A with 2 active heroes, and rank 3 is B with 3 active
        /// heroes.
        /// </summary>
        private static string ResolveGrade(string status, int rank, int activeHeroCount)
        {
            // Only the exact status "idle" maps to standby; any other status continues to the rank
            // tiers.
            if (string.Equals(status, "idle", StringComparison.Ordinal))
            {
                return "standby";
            }

            if (rank == 1)
            {
                return "S";
            }

            if (rank <= Math.Max(2, (int)Math.Ceiling(activeHeroCount * 0.34)))
            {
                return "A";
            }

            if (rank <= Math.Max(3, (int)Math.Ceiling(activeHeroCount * 0.67)))
            {
                return "B";
            }

            return "C";
        }

        /// <summary>
        /// Carries SortOrder and IsActive next to the DTO only for sorting; neither value is copied
        /// into the report.
        /// </summary>
        private sealed record RankedHero(
            HeroBattleReportHeroDto Dto,
            int SortOrder,
            bool IsActive);

        /// <summary>
        /// Reference totals for the previous local day, feeding the over-day-over-day comparison.
        /// </summary>
        private sealed record PreviousDayTotals(
            bool HasData,
            int ActiveHeroCount,
            int ExecutionCount,
            int ToolCallCount,
            long TotalTokens,
            int SessionCreatedCount,
            int ProposalCount,
            long QuavazoNetChange)
        {
            /// <summary>
            /// Zeroed reference used when the previous day cannot be read.
            /// </summary>
            public static PreviousDayTotals Unavailable { get; } = new(
                HasData: false,
                ActiveHeroCount: 0,
                ExecutionCount: 0,
                ToolCallCount: 0,
                TotalTokens: 0,
                SessionCreatedCount: 0,
                ProposalCount: 0,
                QuavazoNetChange: 0);
        }
    }
}
