namespace CalsaBex.Orleans;

using global::Orleans;
using CalsaBex.Models;

/// <summary>
/// 小助手响应（Qoder）- 继承自 ExecutorResponse
/// </summary>
[GenerateSerializer]
public class QoderResponse : ExecutorResponse
{
}
