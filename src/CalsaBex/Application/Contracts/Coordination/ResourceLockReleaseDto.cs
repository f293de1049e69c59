/*
 * Serializable result of releasing a resource lock: whether it was released, the prior status and
 * the holder.
 */
namespace CalsaBex.Application.Contracts.Coordination;

[GenerateSerializer]
public class ResourceLockReleaseDto
{
    [Id(0)] public bool Released { get; set; }
    [Id(1)] public string PreviousStatus { get; set; } = string.Empty;
    [Id(2)] public string? HolderOwnerId { get; set; }
}
