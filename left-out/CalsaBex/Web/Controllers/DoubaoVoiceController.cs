/*
 * Exposes two Doubao voice endpoints. A GET on the ws route passes upgradeable WebSocket requests
 * straight to the injected handler and answers anything else with a plain-text 400. The test
 * action validates a client configuration, converts it to the SDK configuration, then opens and
 * closes one connection to check that the service can be reached.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CalsaBex.Web.DoubaoVoice.SDK;
using CalsaBex.Web.DoubaoVoice.WebProxy.Handlers;
using CalsaBex.Web.DoubaoVoice.WebProxy.Models;

namespace CalsaBex.Web.Controllers;

[ApiController]
[Route("api/[controller]")]
public class DoubaoVoiceController : ControllerBase
{
    private readonly DoubaoWebSocketHandler _webSocketHandler;
    private readonly ILogger<DoubaoVoiceController> _logger;

    public DoubaoVoiceController(
        DoubaoWebSocketHandler webSocketHandler,
        ILogger<DoubaoVoiceController> logger)
    {
        _webSocketHandler = webSocketHandler;
        _logger = logger;
    }

    [HttpGet("ws")]
    public async Task GetWebSocket()
    {
        if (HttpContext.WebSockets.IsWebSocketRequest)
        {
            // The handler receives the whole HttpContext and owns the socket from here on.
            await _webSocketHandler.HandleAsync(HttpContext);
        }
        else
        {
            HttpContext.Response.StatusCode = 400;
            await HttpContext.Response.WriteAsync("Expected WebSocket request");
        }
    }

    [HttpPost("test")]
    public async Task<IActionResult> TestConnection([FromBody] ClientConfigDto config)
    {
        try
        {
            config.Validate();
            var doubaoConfig = config.ToDoubaoVoiceConfig();
            // The using declaration disposes the client when the method exits, including when
            // connecting or disconnecting throws.
            using var client = new DoubaoVoiceClient(doubaoConfig, null);
            await client.ConnectAsync();
            await client.DisconnectAsync();
            return Ok(new { success = true, message = "Connection successful" });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to test Doubao connection");
            // Any failure in validation, conversion, connecting or disconnecting ends here and is
            // returned as a 400 carrying the exception message.
            return BadRequest(new { success = false, error = ex.Message });
        }
    }
}
