using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Orleans;
using CalsaBex.Orleans.State;
using Volo.Abp.DependencyInjection;
