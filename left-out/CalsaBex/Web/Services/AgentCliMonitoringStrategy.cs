/*
 * Names two agent CLI monitoring choices, Grain and Provider, visible only inside this assembly.
 */
namespace CalsaBex.Web.Services;

internal enum AgentCliMonitoringStrategy
{
    Grain,
    Provider
}
