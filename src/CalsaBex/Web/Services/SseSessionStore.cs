using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Text.Json;
using CalsaBex.ClaudeHelper;
using CalsaBex.Dlc;
using CalsaBex.Models;
using CalsaBex.Web.Dlc;
using CalsaBex.Orleans;
using Microsoft.AspNetCore.SignalR;
using CalsaBex.SignalR;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Web.Services;
