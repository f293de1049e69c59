using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Application.Options;
using Microsoft.Extensions.Options;

namespace CalsaBex.Application.Services;

public interface INotificationRuleReader
{
    /// <summary>
    /// 读取最新 token monitor 告警规则。
    /// </summary>
    /// <param name="cancellationToken">取消令牌。</param>
    /// <returns>通知规则快照。</returns>
    Task<TokenUsageAlertRules> GetTokenUsageAlertRulesAsync(
        CancellationToken cancellationToken = default);
}
