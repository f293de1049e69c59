namespace CalsaBex.Application.Contracts.Dto.DataManagement;

[GenerateSerializer]
public class SaveCatalogDto
{
}

[GenerateSerializer]
public class ActivateSaveResultDto
{
}

[GenerateSerializer]
public class ActivateSaveRequestDto
{
    [Id(0)] public string SaveId { get; set; } = string.Empty;
}
