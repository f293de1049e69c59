/*
 * Abstraction that handles one HTTP context for the Doubao voice proxy.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace CalsaBex.Web.DoubaoVoice.WebProxy.Abstractions;

public interface IDoubaoWebSocketHandler
{
    Task HandleAsync(HttpContext context);
}
