/*
 * Executor response kinds; Orleans serializes the explicit numbers, so keep existing values fixed.
 */
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer]
public enum ExecutorResponseType
{
    Text = 0,
    ToolCall = 1,
    Completion = 2,
    Error = 3,
    Thinking = 4,
    Status = 5,
    AgentWorkSnapshot = 6,
    Question = 7,
    SteerOutcome = 8
}
