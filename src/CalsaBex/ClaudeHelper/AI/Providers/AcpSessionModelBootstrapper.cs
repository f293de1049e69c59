/*
 * Chooses which model an ACP session should use and switches the session to it. The request's
 * model takes priority over the provider configuration's. Both pass through NormalizeModel, which
 * trims them, canonicalises the casing of the two minimax names, and maps "glm-5.0" to
 * "glm-5-turbo" for every provider except CodebuddyCli. EnsureConfiguredModelAsync skips the
 * switch when the session already reports that model. ShouldRetryBootstrap allows one retry, only
 * for the glm-5 values and never on cancellation. Other failures are logged and wrapped in
 * InvalidOperationException.
 */
using Microsoft.Extensions.Logging;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.AI.Models;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Resolves request/provider model configuration and bootstraps ACP session models.
/// </summary>
internal static class AcpSessionModelBootstrapper
{
    /// <summary>
    /// Canonical GLM value; NormalizeModel rewrites the legacy value below into this one.
    /// </summary>
    private const string Glm5TurboModelValue = "glm-5-turbo";
    private const string LegacyGlm5TurboModelValue = "glm-5.0";
    private const string MinimaxM27ModelValue = "minimax-m2.7";
    private const string MinimaxM27HighSpeedModelValue = "minimax-m2.7-high-speed";

    public static string? ResolveEffectiveModel(
        AIRequest request,
        ProviderConfiguration configuration,
        string providerName)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(providerName);

        // A blank request model falls back to the configuration. For example, request " " with
        // configuration "GLM-5.0" gives "glm-5-turbo" for a non-CodebuddyCli provider, and two
        // blanks give null.
        return NormalizeModel(request.Model, providerName)
               ?? NormalizeModel(configuration.Model, providerName);
    }

    public static async Task<string?> EnsureConfiguredModelAsync(
        IACPSession session,
        AIRequest request,
        ProviderConfiguration configuration,
        string providerName,
        ILogger logger,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(session);
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(providerName);
        ArgumentNullException.ThrowIfNull(logger);

        var effectiveModel = ResolveEffectiveModel(request, configuration, providerName);
        // Null means no model is set anywhere, so the session is left on whatever model it already
        // has.
        if (effectiveModel is null)
        {
            return null;
        }

        var requestedModel = NormalizeModel(request.Model, providerName);
        var configuredModel = NormalizeModel(configuration.Model, providerName);
        var sessionId = session.SessionId ?? "(none)";
        // This is a case-sensitive comparison against the normalized value. On a match, no call is
        // made to the session.
        if (string.Equals(session.ModelState?.CurrentModelId, effectiveModel, StringComparison.Ordinal))
        {
            logger.LogDebug(
                "Skipping ACP model bootstrap for {Provider} because session {SessionId} already uses {Model}. RequestedModel={RequestedModel}, ConfiguredModel={ConfiguredModel}",
                providerName,
                sessionId,
                effectiveModel,
                requestedModel ?? "(none)",
                configuredModel ?? "(none)");
            return effectiveModel;
        }

        // Counts failed attempts so far; the logs show attempt + 1, so the first try appears as
        // attempt 1.
        var attempt = 0;

        // The loop exits only by return or throw. With ShouldRetryBootstrap it runs at most twice.
        while (true)
        {
            try
            {
                if (attempt > 0)
                {
                    logger.LogInformation(
                        "Retrying ACP model bootstrap for provider {Provider}, session {SessionId}, requestedModel {RequestedModel}, effectiveModel {EffectiveModel}, attempt {Attempt}",
                        providerName,
                        sessionId,
                        requestedModel ?? configuredModel ?? "(none)",
                        effectiveModel,
                        attempt + 1);
                }

                await session.EnsureSessionModelAsync(effectiveModel, cancellationToken);
                return effectiveModel;
            }
            catch (Exception ex) when (ShouldRetryBootstrap(ex, effectiveModel, attempt, cancellationToken))
            {
                logger.LogWarning(
                    ex,
                    "Transient ACP model bootstrap failure for provider {Provider}, session {SessionId}, requestedModel {RequestedModel}, effectiveModel {EffectiveModel}, attempt {Attempt}",
                    providerName,
                    sessionId,
                    requestedModel ?? configuredModel ?? "(none)",
                    effectiveModel,
                    attempt + 1);
                // Once attempt is 1, ShouldRetryBootstrap returns false, so a second failure goes
                // to the catch below.
                attempt++;
            }
            catch (Exception ex)
            {
                logger.LogError(
                    ex,
                    "Failed to bootstrap ACP session model for provider {Provider}, session {SessionId}, requestedModel {RequestedModel}, effectiveModel {EffectiveModel}, attempt {Attempt}",
                    providerName,
                    sessionId,
                    requestedModel ?? configuredModel ?? "(none)",
                    effectiveModel,
                    attempt + 1);
                // Every failure that is not retried, cancellation included, surfaces as
                // InvalidOperationException with the original as its inner exception.
                throw new InvalidOperationException(
                    $"Failed to bootstrap ACP session model '{effectiveModel}' for provider '{providerName}'.",
                    ex);
            }
        }
    }

    private static bool ShouldRetryBootstrap(
        Exception ex,
        string effectiveModel,
        int attempt,
        CancellationToken cancellationToken)
    {
        // This is an ordinal match on the normalized value. "glm-5.0" can still arrive here for
        // CodebuddyCli, since that provider keeps it.
        var isFlakyManagedGlm = string.Equals(effectiveModel, Glm5TurboModelValue, StringComparison.Ordinal)
                                || string.Equals(effectiveModel, LegacyGlm5TurboModelValue, StringComparison.Ordinal);

        // Attempt 0 may retry; attempt 1 or more never does, and neither does any non-GLM model.
        if (attempt >= 1 || !isFlakyManagedGlm)
        {
            return false;
        }

        // A canceled operation or token is not retried, so the caller sees the failure right away.
        if (ex is OperationCanceledException || cancellationToken.IsCancellationRequested)
        {
            return false;
        }

        return true;
    }

    private static string? NormalizeModel(string? model, string providerName)
    {
        if (string.IsNullOrWhiteSpace(model))
        {
            return null;
        }

        var normalized = model.Trim();
        // Matching ignores case and returns the lowercase constant, for example "MiniMax-M2.7"
        // becomes "minimax-m2.7".
        if (string.Equals(normalized, MinimaxM27ModelValue, StringComparison.OrdinalIgnoreCase))
        {
            return MinimaxM27ModelValue;
        }

        if (string.Equals(normalized, MinimaxM27HighSpeedModelValue, StringComparison.OrdinalIgnoreCase))
        {
            return MinimaxM27HighSpeedModelValue;
        }

        // Other values come back trimmed with their casing kept. CodebuddyCli also keeps "glm-5.0"
        // as written.
        if (string.Equals(providerName, "CodebuddyCli", StringComparison.OrdinalIgnoreCase)
            || !string.Equals(normalized, LegacyGlm5TurboModelValue, StringComparison.OrdinalIgnoreCase))
        {
            return normalized;
        }

        // Reached only for "glm-5.0" in any casing with a provider other than CodebuddyCli.
        return Glm5TurboModelValue;
    }
}
