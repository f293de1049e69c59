using Volo.Abp.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc;
using CalsaBex.Models;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// SignalR 模型 API - 提供 SignalR 消息类型和请求类型的 OpenAPI 支持
/// </summary>
[ApiController]
[Route("api/models")]
public class SignalRModelsController : AbpControllerBase
{
    /// <summary>
    /// 获取 SignalR 消息类型
    /// </summary>
    /// <returns>消息类型信息</returns>
    [HttpGet("message-types")]
    public SignalRDtoBase? GetMessageTypes()
    {
        // Returns null on purpose; the endpoint exists so the SignalR DTO base type shows up in
        // the OpenAPI schema.
        return null;
    }

    /// <summary>
    /// 获取 SignalR 请求类型
    /// </summary>
    /// <returns>请求类型信息</returns>
    [HttpGet("request-types")]
    public SignalRReqBase? GetRequestTypes()
    {
        // Like message-types, this exists only to expose the request base type in the schema.
        return null;
    }
}
