namespace CalsaBex.Web.DoubaoVoice.WebProxy.Services;

/// <summary>
/// 火山录音 Web 代理热词合成器，统一处理手动热词、ID 热词与默认 combine_mode，
/// 确保首个 transport 请求与后续重连共享同一来源优先级。
/// </summary>
public interface IDoubaoRecognitionHotwordComposer
{
    /// <summary>
    /// 将不同来源的热词候选归一化为 request.corpus 可直接使用的配置。
    /// </summary>
    DoubaoRecognitionHotwordConfig Compose(
        string manualContextText,
        string boostingTableId,
        bool? combineMode,
        string projectContextText);
}
