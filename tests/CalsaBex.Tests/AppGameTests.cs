/*
 * Unit tests that run application pieces directly, with no host. They cover DLC effective
 * resolution against an in-memory catalog snapshot, mapping global milestones to user-points
 * grants checked against the rule catalog, the Quavazo statistics report over a fake repository
 * and a fixed clock, and the mode check of Steam sync. Each test builds its own inputs, so the
 * tests share no state and can run in any order.
 */
using CalsaBex.Application;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Dlc;
using CalsaBex.DomainServices;
using CalsaBex.Orleans;
using Xunit;

namespace CalsaBex.Tests;

public class AppGameTests
{
    /// <summary>
    /// Catalog with a single installed, enabled entry whose grant counts as verified at call time.
    /// Its descriptor carries only the current "pcode." id, so lookups by the "calsabex." id must
    /// be matched to it by the resolver.
    /// </summary>
    private static DlcCatalogSnapshot HostWithVerifiedTurboEngine()
    {
        var descriptor = new DlcDescriptor { DlcId = "pcode.turbo-engine", DisplayName = "Turbo Engine" };
        return new DlcCatalogSnapshot(
        [
            new DlcCatalogEntry
            {
                CandidateName = "turbo-engine",
                DirectoryPath = "/dlc/turbo-engine",
                Descriptor = descriptor,
                Status = DlcLoadStatus.Enabled,
                LifecycleState = DlcLifecycleState.Enabled,
                IsEnabled = true,
                VerifiedGrant = new VerifiedDlcGrant
                {
                    Descriptor = descriptor,
                    Envelope = new DlcGrantEnvelope { DlcId = "pcode.turbo-engine" },
                    VerifiedAtUtc = DateTime.UtcNow
                }
            }
        ]);
    }

    [Fact]
    public void Dlc_access_is_active_only_for_an_installed_verified_pack_that_no_program_option_disables()
    {
        var now = DateTimeOffset.UtcNow;
        var host = HostWithVerifiedTurboEngine();

        // The legacy id and the current id name the same pack.
        var active = DlcEffectiveResolution.ResolveEntry(host, "calsabex.turbo-engine", null, now)
            .ToAccessStateSnapshot("calsabex.turbo-engine", now, TimeSpan.FromSeconds(15));
        // The guard result is built from the access snapshot alone, so this checks that an active
        // resolution passes through to an allowed feature.
        Assert.True(new CalsaBex.Web.Dlc.DlcFeatureGuardResult("turbo-engine", active).IsAllowed);

        // The disabling option names the legacy id while the lookup uses the current one, so the
        // override must match across both ids. The host side stays active and only the effective
        // state is switched off.
        var disabled = DlcEffectiveResolution.ResolveEntry(
            host,
            "pcode.turbo-engine",
            new DlcProgramOptionSnapshot { DlcId = "calsabex.turbo-engine", IsDisabled = true, Source = "settings" },
            now);
        Assert.False(disabled.IsActive);
        Assert.True(disabled.HostIsActive);
        Assert.True(disabled.DisableOverrideApplied);

        // With an empty catalog the pack is neither installed nor active, and the guard refuses it
        // even with a zero time span.
        var missing = DlcEffectiveResolution.ResolveEntry(DlcCatalogSnapshot.Empty, "calsabex.turbo-engine", null, now);
        Assert.False(missing.IsActive);
        Assert.False(missing.IsInstalled);
        Assert.False(new CalsaBex.Web.Dlc.DlcFeatureGuardResult(
            "turbo-engine",
            missing.ToAccessStateSnapshot("calsabex.turbo-engine", now, TimeSpan.Zero)).IsAllowed);
    }

    [Fact]
    public void User_points_grants_follow_the_rule_catalog_and_reject_unknown_kinds_and_altered_amounts()
    {
        // The kind is padded and upper-case, yet the expected key holds "create", so the mapper
        // trims and lower-cases it. The key reads kind:milestone:proposal:user, and a null first
        // argument ends it with the single-user placeholder.
        var grant = UserPointsGrantMapper.MapGlobalMilestone(null, " CREATE ", 3, "proposal-1", DateTime.UtcNow);

        Assert.NotNull(grant);
        Assert.Equal("global-achievement:create:3:proposal-1:__global_single_user__", grant!.IdempotencyKey);
        Assert.True(UserPointsRuleCatalog.IsConfiguredGrant(grant));

        // A kind the rule catalog does not know yields no grant at all, rather than a grant with a
        // zero amount.
        Assert.Null(UserPointsGrantMapper.MapGlobalMilestone(null, "no-such-kind", 1, "x", DateTime.UtcNow));
        // A grant is valid only while its amount equals the configured one, so raising it by 1
        // makes it fail the check.
        grant.Amount += 1;
        Assert.False(UserPointsRuleCatalog.IsConfiguredGrant(grant));
    }

    /// <summary>
    /// Read-only fake: the range query keeps records whose minute lies inside both bounds
    /// inclusive, and the latest-before query always returns the fixed record. Upserts throw
    /// because the report only reads.
    /// </summary>
    private sealed class HistoryRepository(List<QuavazoPublicHistoryRecord> records, QuavazoPublicHistoryRecord? before)
        : IQuavazoStatisticsRepository
    {
        public Task UpsertSnapshotAsync(QuavazoStatisticsSnapshotWriteModel snapshot, CancellationToken cancellationToken = default)
            => throw new NotSupportedException();

        public Task<IReadOnlyList<QuavazoPublicHistoryRecord>> GetPublicHistoryAsync(DateTime startBucketUtc, DateTime endBucketUtc, CancellationToken cancellationToken = default)
            => Task.FromResult<IReadOnlyList<QuavazoPublicHistoryRecord>>(records
                .Where(item => item.BucketMinuteUtc >= startBucketUtc && item.BucketMinuteUtc <= endBucketUtc)
                .ToList());

        public Task<QuavazoPublicHistoryRecord> GetLatestPublicHistoryAsync(DateTime atOrBeforeBucketUtc, CancellationToken cancellationToken = default)
            => Task.FromResult(before!);
    }

    /// <summary>
    /// Pins "now" so the minute buckets of the report are deterministic.
    /// </summary>
    private sealed class FixedTime(DateTimeOffset now) : TimeProvider
    {
        public override DateTimeOffset GetUtcNow() => now;
    }

    [Fact]
    public async Task Quavazo_history_report_carries_the_balance_forward_over_minutes_without_a_record()
    {
        var now = new DateTimeOffset(2026, 3, 9, 12, 0, 0, TimeSpan.Zero);
        // The only data before the window: a balance of 100 twenty minutes ago. No record falls
        // inside the window until the one two minutes ago.
        var before = new QuavazoPublicHistoryRecord { BucketMinuteUtc = now.UtcDateTime.AddMinutes(-20), Balance = 100, UpdatedAtUtc = now.UtcDateTime.AddMinutes(-20) };
        var later = new QuavazoPublicHistoryRecord { BucketMinuteUtc = now.UtcDateTime.AddMinutes(-2), Balance = 130, UpdatedAtUtc = now.UtcDateTime.AddMinutes(-2) };
        var service = new QuavazoStatisticsReportService(new HistoryRepository([later], before), new FixedTime(now));

        // Over a 10-minute range the assertions expect nine points. The first eight carry 100
        // forward from the earlier record, the current balance is 130, and the net change is 130 −
        // 100 = 30.
        var report = await service.GetReportAsync(TimeSpan.FromMinutes(10), "10m");

        Assert.Equal("10m", report.Range);
        Assert.True(report.Metadata.HasFilledGaps);
        Assert.Equal(9, report.PublicSeries.Count);
        Assert.All(report.PublicSeries.Take(8), point => Assert.Equal(100, point.Balance));
        Assert.Equal(130, report.Summary.CurrentPublicBalance);
        Assert.Equal(30, report.Summary.NetChange);
        // A zero-length range is rejected instead of producing an empty report.
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => service.GetReportAsync(TimeSpan.Zero, "0"));
    }

    [Fact]
    public async Task Steam_sync_rejects_an_unknown_mode_before_anything_runs()
    {
        // Three dependencies are null, so the test only passes if the mode is validated before any
        // of them is touched. Otherwise a NullReferenceException would replace the expected
        // BusinessException.
        var service = new SteamAppService(
            Microsoft.Extensions.Options.Options.Create(new CalsaBex.Application.Options.SteamOptions()),
            null!,
            null!,
            null!,
            new SteamAchievementCatalog());

        var error = await Assert.ThrowsAsync<Volo.Abp.BusinessException>(
            () => service.SyncAsync(new SteamSyncRequestDto { Mode = "everything" }));
        Assert.Equal(SteamErrorCodes.Validation, error.Code);
    }
}
