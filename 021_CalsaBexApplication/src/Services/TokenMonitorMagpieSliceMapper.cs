using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;
using static CalsaBex.Application.Services.TokenMonitorMagpieSeriesParser;

namespace CalsaBex.Application.Services;
