/*
 * Contract for asynchronously obtaining a snapshot of hero primary profession presets, with an
 * optional cancellation token that can stop the lookup.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

public interface IHeroPrimaryProfessionPresetProvider
{
    Task<HeroPrimaryProfessionPresetSnapshot> GetSnapshotAsync(
        CancellationToken cancellationToken = default);
}
