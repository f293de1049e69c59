using CalsaBex.Web.Controllers;
using CalsaBex.Web.DoubaoVoice.SDK;
using CalsaBex.Web.DoubaoVoice.WebProxy.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CalsaBex.Web.Services;

/// <summary>
/// Tests Doubao speech credentials the way the voice proxy uses them: the client config is
/// validated, a connection to the configured endpoint is opened and closed again. A failure is a
/// result, not an exception.
/// </summary>
public sealed class DoubaoConnectionTestAppService(
    IOptions<VoiceProxyOptions> options,
    ILogger<DoubaoConnectionTestAppService> logger) : IDoubaoConnectionTestAppService
{
    public async Task<DoubaoConnectionTestResult> TestAsync(ClientConfigDto config)
    {
        try
        {
            config.Validate();
            var proxy = options.Value;
            if (!Uri.TryCreate(proxy.DoubaoEndpoint, UriKind.Absolute, out var endpoint))
            {
                return new DoubaoConnectionTestResult
                {
                    Success = false,
                    Message = "VoiceProxy:DoubaoEndpoint is not set to an absolute address",
                };
            }

            using var client = new DoubaoVoiceClient(
                config.ToDoubaoVoiceConfig(endpoint, proxy.ConnectionTimeoutSeconds, proxy.BufferSize),
                logger);
            await client.ConnectAsync();
            await client.DisconnectAsync();
            return new DoubaoConnectionTestResult { Success = true, Message = "Connection successful" };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to test Doubao connection");
            return new DoubaoConnectionTestResult { Success = false, Message = ex.Message };
        }
    }
}
