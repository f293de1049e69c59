/*
 * Loads the configured progression settings into the static HeroProgressionCalculator, logs the
 * values that result, and then asks the progression service to initialize the progression grain.
 * Configure has to run first, because the logged daily target, the caps and the version are read
 * back from the calculator after it has been configured.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.DomainServices;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application;

public class HeroProgressionStartupInitializer : ISingletonDependency
{
    private readonly IHeroProgressionService heroProgressionService;
    private readonly IOptions<HeroProgressionConfiguration> progressionOptions;
    private readonly ILogger<HeroProgressionStartupInitializer> logger;

    public HeroProgressionStartupInitializer(
        IHeroProgressionService heroProgressionService,
        IOptions<HeroProgressionConfiguration> progressionOptions,
        ILogger<HeroProgressionStartupInitializer> logger)
    {
        this.heroProgressionService = heroProgressionService;
        this.progressionOptions = progressionOptions;
        this.logger = logger;
    }

    public async Task InitializeAsync(
        CancellationToken cancellationToken = default)
    {
        // Calling this after the log statement would log the calculator's earlier values instead
        // of the configured ones.
        HeroProgressionCalculator.Configure(progressionOptions.Value);
        // The days-to-maximum-level value is logged straight from the options, not read from the
        // calculator.
        logger.LogInformation(
            "Ensuring hero progression is initialized with {DailyTargetExperienceM}M/day curve, {DailyCapExperienceM}M/day cap, {HourlyCapExperienceM}M/hour cap, {DaysToMaximumLevel} days, version {ProgressionVersion}",
            HeroProgressionCalculator.DailyTargetExperienceM,
            HeroProgressionCalculator.DailyExperienceGainLimitM,
            HeroProgressionCalculator.HourlyExperienceGainLimitM,
            progressionOptions.Value.DaysToMaximumLevel,
            HeroProgressionCalculator.ProgressionVersion);

        await heroProgressionService.EnsureInitializedAsync(
            cancellationToken);
    }
}
