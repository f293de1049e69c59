namespace CalsaBex.Application.Contracts.Dto;
