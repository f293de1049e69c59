using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// 兼容旧 HTTP 客户端的请求体；实体写入由 HeroWorkflowAppService / Orleans 闭环承担。
/// </summary>
public class UpdateDefaultHeroDto
{
    /// <summary>
    /// 要设置为默认的英雄ID
    /// </summary>
    public string? HeroId { get; set; }
}
