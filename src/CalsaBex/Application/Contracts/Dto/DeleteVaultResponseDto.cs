/*
 * Result of deleting a vault: whether the record was deleted and, separately, whether local file
 * deletion was requested, its status text and its outcome.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class DeleteVaultResponseDto
{
    [Id(0)] public string Id { get; set; } = string.Empty;
    [Id(1)] public bool Deleted { get; set; }
    [Id(2)] public bool DeleteLocalFilesRequested { get; set; }
    [Id(3)] public string LocalFilesDeletionStatus { get; set; } = string.Empty;
    [Id(4)] public bool LocalFilesDeleted { get; set; }
}
