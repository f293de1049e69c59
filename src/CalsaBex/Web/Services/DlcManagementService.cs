using CalsaBex.Dlc;
using CalsaBex.Models;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using CalsaBex.Web.Dlc;
using CalsaBex.Orleans;
using Microsoft.AspNetCore.SignalR;
using CalsaBex.SignalR;
using Microsoft.Extensions.Options;

namespace CalsaBex.Web.Services;
