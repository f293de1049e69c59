/*
 * Wraps one TransferHistory as Orleans-serializable grain state, with a new empty history created
 * for each new state.
 */
using System.Text.Json.Serialization;
using Orleans;
using CalsaBex.Models;
using CalsaBex.Orleans.Models;

namespace CalsaBex.Orleans.State
{
    /// <summary>
    /// Workspace Grain State
    /// </summary>
    [GenerateSerializer]
    public class WorkspaceArchiveState
    {
        /// <summary>
        /// Serializer field Id, which stored state is matched by.
        /// </summary>
        [Id(0)]
        public TransferHistory History { get; set; } = new();
    }
}
