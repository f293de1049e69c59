using System.Text.Json;
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers.Acp;
using TallaTia.Libs.Providers.Runtime;

namespace TallaTia.Libs.Providers.Dsh;

/// <summary>
/// dsh in ACP mode ("dsh acp"), spoken to over stdio.
/// </summary>
public sealed class DshProvider : AcpCliProvider<DshOptions>
{
    public const string DefaultExecutable = "dsh";

    public DshProvider(
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        string executablePath = DefaultExecutable,
        ICliProcessOwnershipTracker? processOwnershipTracker = null)
        : base("calsabex", ["acp"], () => new DshOptions { ExecutablePath = executablePath }, runtimeEnvironmentResolver, processOwnershipTracker)
    {
    }

    /// <summary>
    /// Asks dsh, started with the options' provider and model, whether its prompts take images:
    /// the agent's "initialize" answer carries agentCapabilities.promptCapabilities.image.
    /// </summary>
    public async Task<DshImageInputProbeResult> ProbeImageInputAsync(DshOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);
        var arguments = new List<string>(options.ExtraArguments);
        if (!string.IsNullOrWhiteSpace(options.Provider))
        {
            arguments.AddRange(["--provider", options.Provider.Trim()]);
        }

        if (!string.IsNullOrWhiteSpace(options.Model))
        {
            arguments.AddRange(["--model", options.Model.Trim()]);
        }

        var probeOptions = options with
        {
            ExecutablePath = string.IsNullOrWhiteSpace(options.ExecutablePath) ? DefaultExecutable : options.ExecutablePath,
            ExtraArguments = arguments,
        };

        try
        {
            var result = await ReadInitializeResultAsync(probeOptions, cancellationToken).ConfigureAwait(false);
            if (result.ValueKind == JsonValueKind.Object
                && result.TryGetProperty("agentCapabilities", out var capabilities) && capabilities.ValueKind == JsonValueKind.Object
                && capabilities.TryGetProperty("promptCapabilities", out var prompt) && prompt.ValueKind == JsonValueKind.Object
                && prompt.TryGetProperty("image", out var image)
                && image.ValueKind is JsonValueKind.True or JsonValueKind.False)
            {
                return new DshImageInputProbeResult(image.GetBoolean(), null);
            }

            return new DshImageInputProbeResult(null, "dsh did not report its prompt capabilities.");
        }
        catch (Exception exception) when (exception is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            return new DshImageInputProbeResult(null, exception.Message);
        }
    }
}

/// <summary>
/// What an image-input probe learned: whether prompts take images, or null with the reason when
/// dsh could not tell.
/// </summary>
public sealed record DshImageInputProbeResult(bool? AcceptsImages, string? Error);
