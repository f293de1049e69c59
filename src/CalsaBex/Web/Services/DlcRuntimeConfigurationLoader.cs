using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.Orleans;
using Volo.Abp.DependencyInjection;
using System.Collections.Concurrent;
using CalsaBex.Web.Dlc;

namespace CalsaBex.Web.Services;
