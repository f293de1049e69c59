using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Services;

namespace CalsaBex.Application.Services;
