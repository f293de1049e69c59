using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;
using CalsaBex.Orleans.IGrains;

namespace CalsaBex.Application.Services;
