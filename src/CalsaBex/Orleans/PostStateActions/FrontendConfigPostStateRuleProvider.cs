/*
 * Supplies post-state rules from the stored frontend configuration, and falls back to the
 * catalog's default rules when no rule list is configured. Each call reads the store again and
 * maps each configured rule, one to one, into a new definition.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.PostStateActions;
using CalsaBex.Application.Services;

namespace CalsaBex.Orleans.PostStateActions;

internal sealed class FrontendConfigPostStateRuleProvider : IPostStateRuleProvider
{
    private readonly IFrontendConfigStore m_frontendConfigStore;
    private readonly IPostStateActionCatalog m_catalog;

    public FrontendConfigPostStateRuleProvider(
        IFrontendConfigStore frontendConfigStore,
        IPostStateActionCatalog catalog)
    {
        m_frontendConfigStore = frontendConfigStore;
        m_catalog = catalog;
    }

    public async Task<IReadOnlyList<PostStateRuleDefinition>> GetRulesAsync(CancellationToken cancellationToken = default)
    {
        var result = await m_frontendConfigStore.GetAsync(cancellationToken);
        // A null at any level of this path selects the defaults. A list that is present but empty
        // returns no rules at all.
        var configuredRules = result.Snapshot?.GeneralSettings?.PostStateActions?.Rules;
        if (configuredRules == null)
        {
            return m_catalog.DefaultRules;
        }

        return configuredRules
            .Select(rule => new PostStateRuleDefinition(
                rule.Id,
                rule.SessionKind,
                rule.TriggerState,
                rule.Action,
                rule.Enabled))
            .ToList();
    }
}
