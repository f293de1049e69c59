/*
 * A request that names one install wizard component by its ComponentId string.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class InstallWizardComponentRequestDto
{
    [Id(0)] public string ComponentId { get; set; } = string.Empty;
}
