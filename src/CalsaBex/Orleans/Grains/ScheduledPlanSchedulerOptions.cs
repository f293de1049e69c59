using CalsaBex.Application.Contracts;
using CalsaBex.Application.Services;
using Orleans;
using Orleans.Runtime;
using Orleans.Storage;

namespace CalsaBex.Orleans.Grains
{
    /// <summary>
    /// Configuration for the scheduled plan scheduler grain.
    /// </summary>
    public sealed class ScheduledPlanSchedulerOptions
    {
        /// <summary>
        /// Scheduler tick interval. Default 30 seconds.
        /// </summary>
        public TimeSpan TickInterval { get; set; } = TimeSpan.FromSeconds(30);
    }
}
