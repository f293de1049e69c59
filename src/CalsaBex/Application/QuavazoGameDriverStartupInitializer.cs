/*
 * Activates the game driver at startup when configuration enables it. It logs the acknowledgement
 * window, the consume range and the adventure entry cost, then asks the game driver grain to
 * ensure it is initialized. When the driver is disabled, nothing on Orleans is called.
 */
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Orleans;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Orleans;

namespace CalsaBex.Application;

public sealed class QuavazoGameDriverStartupInitializer
{
    private readonly IGrainFactory _grainFactory;
    private readonly IOptions<QuavazoGameDriverConfiguration> _options;
    private readonly ILogger<QuavazoGameDriverStartupInitializer> _logger;

    public QuavazoGameDriverStartupInitializer(
        IGrainFactory grainFactory,
        IOptions<QuavazoGameDriverConfiguration> options,
        ILogger<QuavazoGameDriverStartupInitializer> logger)
    {
        _grainFactory = grainFactory;
        _options = options;
        _logger = logger;
    }

    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        // The options are read at call time, so a disabled driver returns before any grain
        // reference is obtained.
        if (!_options.Value.Enabled)
        {
            _logger.LogInformation("QuavaZo game driver is disabled; skipping Orleans activation.");
            return;
        }

        _logger.LogInformation(
            "Activating QuavaZo game driver with {AckWindowSeconds}s ack window, consume range {MinConsumePower}-{MaxConsumePower}, and adventure entry cost {AdventureEntryCostPower}",
            _options.Value.AckWindowSeconds,
            _options.Value.MinConsumePowerM,
            _options.Value.MaxConsumePowerM,
            _options.Value.AdventureEntryCostPower);

        // Because the call is awaited, a failure in the grain call surfaces as an exception from
        // InitializeAsync.
        await _grainFactory.GetGameDriverGrain().EnsureInitializedAsync();
    }
}
