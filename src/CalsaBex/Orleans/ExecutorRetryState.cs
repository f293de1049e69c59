/*
 * Retry states for executor runs; Orleans serializes these explicit numeric values.
 */
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer]
public enum ExecutorRetryState
{
    Retrying = 0,
    Recovered = 1,
    Exhausted = 2
}
