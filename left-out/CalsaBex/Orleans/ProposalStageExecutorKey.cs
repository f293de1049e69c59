namespace CalsaBex.Orleans;

using CalsaBex.Application.Contracts;
using CalsaBex.Models;
using global::Orleans;

/// <summary>
/// 草案阶段执行器键
/// </summary>
[GenerateSerializer]
public enum ProposalStageExecutorKey
{
    /// <summary>
    /// Claude 执行器
    /// </summary>
    Claude = 0,

    /// <summary>
    /// Qoder 执行器
    /// </summary>
    Qoder = 1
}
