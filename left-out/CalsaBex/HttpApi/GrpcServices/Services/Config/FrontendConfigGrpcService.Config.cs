/*
 * Converts the quick-action list from an incoming save patch into QuickActionPatch objects,
 * copying each field one to one. A null list stays null, so the patch's QuickActions is left
 * unset; an empty list gives an empty list.
 */
using CalsaBex.HttpApi.GrpcContracts.Config.V1;
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.FrontendConfig;

namespace CalsaBex.HttpApi.GrpcServices.Services.Config;

public sealed partial class FrontendConfigGrpcService
{
    private static List<QuickActionPatch>? ConvertQuickActions(IEnumerable<FrontendConfigQuickActionItemDto>? quickActions)
    {
        if (quickActions is null)
        {
            return null;
        }

        // The spread builds a new List from the projection, so the patch does not hold on to the
        // request's collection.
        return [.. quickActions.Select(item => new QuickActionPatch
        {
            Id = item.Id,
            Name = item.Name,
            Icon = item.Icon,
            Command = item.Command,
            TerminalBehavior = item.TerminalBehavior,
            DisplayOrder = item.DisplayOrder,
            CreatedAt = item.CreatedAt,
            UpdatedAt = item.UpdatedAt
        })];
    }
}
