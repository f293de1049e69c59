/*
 * The emitter needs the session id plus the tool-result message whose images are turned into
 * messages.
 */
using CalsaBex.Models;
using Volo.Abp.Domain.Services;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.DomainServices
{
    /// <summary>
    /// 将工具结果中的图片转换为结构化 image 消息。
    /// </summary>
    public interface IToolResultImageMessageEmitter : IDomainService, ITransientDependency
    {
        /// <summary>
        /// The optional map gives input file names keyed by tool id, and the emitted image messages
        /// come back as a read-only list.
        /// </summary>
        Task<IReadOnlyList<SessionMessage>> EmitAsync(
            SessionId sessionId,
            SessionMessage toolResultMessage,
            IReadOnlyDictionary<string, string>? inputFileNamesByToolId = null);
    }
}
