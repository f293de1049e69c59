/*
 * Selects whether agent CLI monitoring runs through a grain or a provider.
 */
using System.Threading.Channels;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;

namespace CalsaBex.Web.Services;

public enum AgentCliMonitoringStrategy
{
    Grain,
    Provider
}
