/*
 * A validation error on one MonoSpecs management field: the field name, an error code and a
 * message.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class MonoSpecsManagementFieldErrorDto
{
    [Id(0)] public string Field { get; set; } = string.Empty;
    [Id(1)] public string Code { get; set; } = string.Empty;
    [Id(2)] public string Message { get; set; } = string.Empty;
}
