using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;
using CalsaBex.Application.Services;

namespace CalsaBex.Application.Services;
