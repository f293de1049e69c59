namespace CalsaBex.Application.Contracts.Dto.DataManagement;

[GenerateSerializer]
public class SystemResetResultDto
{
    [Id(0)] public bool Success { get; set; }
}

[GenerateSerializer]
public class SystemResetRequestDto
{
}
