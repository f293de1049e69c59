namespace CalsaBex.Application.Contracts.Dto.DataManagement;
