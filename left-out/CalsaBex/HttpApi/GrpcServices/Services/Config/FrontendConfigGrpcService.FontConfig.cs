/*
 * Maps one stored quick action to its gRPC DTO field by field; Map(FrontendConfigData) applies it
 * to each quick action in a reply.
 */
using CalsaBex.HttpApi.GrpcContracts.Config.V1;
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.FrontendConfig;

namespace CalsaBex.HttpApi.GrpcServices.Services.Config;

public sealed partial class FrontendConfigGrpcService
{
    private static FrontendConfigQuickActionItemDto Map(QuickActionItemData data)
    {
        // Both timestamps are assigned directly, with no time-zone or format conversion here.
        return new FrontendConfigQuickActionItemDto
        {
            Id = data.Id,
            Name = data.Name,
            Icon = data.Icon,
            Command = data.Command,
            TerminalBehavior = data.TerminalBehavior,
            DisplayOrder = data.DisplayOrder,
            CreatedAt = data.CreatedAt,
            UpdatedAt = data.UpdatedAt
        };
    }
}
