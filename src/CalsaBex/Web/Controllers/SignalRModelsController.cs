using Microsoft.AspNetCore.Mvc;
using Volo.Abp.AspNetCore.Mvc;
using CalsaBex.Models;
using Orleans.Serialization;

namespace CalsaBex.Web.Controllers;

/// <summary>
/// The endpoints below always return null; they exist so both SignalR base types appear in the
/// generated API description.
/// </summary>
[ApiController]
[Route("api/models")]
public class SignalRModelsController : AbpControllerBase
{
    /// <summary>
    /// 获取所有SignalR消息类型定义
    /// </summary>
    [HttpGet("message-types")]
    public SignalRDtoBase? GetMessageTypes()
    {
        // This is a dummy controller to ensure SignalRDtoBase serialization
        return null;
    }

    /// <summary>
    /// 获取所有SignalR请求类型定义
    /// </summary>
    [HttpGet("request-types")]
    public SignalRReqBase? GetRequestTypes()
    {
        // This is a dummy controller to ensure SignalRReqBase serialization
        return null;
    }
}
