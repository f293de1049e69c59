/*
 * Tests a Doubao voice connection from a client configuration, returning the outcome.
 */
using System.Threading.Tasks;
using CalsaBex.Web.DoubaoVoice.WebProxy.Models;

namespace CalsaBex.Web.Services;

public interface IDoubaoConnectionTestAppService
{
    Task<DoubaoConnectionTestResult> TestAsync(ClientConfigDto config);
}
