/*
 * Joins string-keyed agent reads and agent process control in one grain interface.
 */
using Orleans;

namespace CalsaBex.Orleans;

public interface IQoderGrain : IAgentReadGrain<string>, IAgentProcessGrain;
