using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;
