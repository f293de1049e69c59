/*
 * Reads every stored hero through the hero repository and returns them as a list.
 */
using CalsaBex.DomainServices;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.Domain.Services;

namespace CalsaBex.Orleans;

[AutoConstructor]
internal partial class GameDriverGrainDbService : DomainService
{
    private readonly IHeroRepository _heroRepository;
    /// <summary>
    /// No filter or paging is applied here.
    /// </summary>
    internal async Task<List<Hero>> LoadPersistedHeroesAsync()
        => await _heroRepository.GetListAsync();
}
