using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;

namespace CalsaBex.Application.Services;
