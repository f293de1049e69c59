using Orleans;

namespace CalsaBex.Models;

/// <summary>
/// AI Provider 类型枚举
/// </summary>
[GenerateSerializer]
public enum AIProviderType
{
    /// <summary>
    /// Claude Code CLI（原生 claude CLI，无翻译层）
    /// </summary>
    ClaudeCodeCli,

    /// <summary>
    /// OpenAI Codex CLI（原生 codex CLI，无翻译层）
    /// </summary>
    CodexCli,

    /// <summary>
    /// GitHub Copilot（通过 @github/copilot-sdk 嵌入模式）
    /// </summary>
    GitHubCopilot,

    /// <summary>
    /// 腾讯 Codebuddy CLI（原生 codebuddy CLI）
    /// </summary>
    CodebuddyCli,

    /// <summary>
    /// OpenCode CLI（原生 opencode CLI，SST 团队出品）
    /// </summary>
    OpenCodeCli,

    /// <summary>
    /// 心流 iFlow CLI（原生 iflow CLI，支持 Qwen3-Coder、DeepSeek-V3.2、Kimi-K2 等模型）
    /// </summary>
    IFlowCli,

    /// <summary>
    /// Hermes CLI（原生 hermes CLI，Nous Research 开源 AI Agent）
    /// </summary>
    HermesCli,

    /// <summary>
    /// Qoder CLI（原生 qodercli CLI，Qoder 出品）
    /// </summary>
    QoderCli,

    /// <summary>
    /// Kiro CLI（原生 kiro CLI，AWS 出品）
    /// </summary>
    KiroCli,

    /// <summary>
    /// Kimi CLI（原生 kimi CLI，Moonshot AI 出品）
    /// </summary>
    KimiCli,

    /// <summary>
    /// Gemini CLI（原生 gemini CLI，Google 出品，编程和设计优先）
    /// </summary>
    GeminiCli,

    /// <summary>
    /// DeepAgents CLI / Deep Agents CLI（原生 deepagents CLI，LangChain 出品，编程优先）
    /// </summary>
    DeepAgentsCli,

    /// <summary>
    /// Reasonix CLI（DeepSeek 缓存优化 Agent，ACP 协议）
    /// </summary>
    ReasonixCli,

    /// <summary>
    /// Pi CLI（原生 pi CLI，轻量级 AI Agent）
    /// </summary>
    PiCli,

    /// <summary>
    /// Oh My Pi CLI（原生 omp CLI，Pi 外形 Coding Agent）
    /// </summary>
    OmpCli,

    /// <summary>
    /// Junie CLI（原生 junie CLI，JetBrains 出品）
    /// </summary>
    JunieCli,

    /// <summary>
    /// Dsh CLI（原生 dsh CLI）
    /// </summary>
    DshCli,

    /// <summary>
    /// OmniRoute（OmniRoute 路由服务）
    /// </summary>
    OmniRoute
}
