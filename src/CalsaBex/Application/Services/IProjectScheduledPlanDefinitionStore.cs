/*
 * Stores a project's scheduled plan definitions under its root, with read, create, replace and
 * delete. It also handles signatures that can be recorded per project.
 */
#pragma warning disable CS8618
#nullable disable
using CalsaBex.Models;

namespace CalsaBex.Application.Services
{
    public interface IProjectScheduledPlanDefinitionStore
    {
        Task<ProjectScheduledPlanDefinitionRead> ReadAsync(
            Guid projectId,
            string projectRoot,
            CancellationToken cancellationToken = default);

        Task<ScheduledPlan> CreateAsync(
            Guid projectId,
            string projectRoot,
            ScheduledPlan plan,
            CancellationToken cancellationToken = default);

        Task<ScheduledPlan> ReplaceAsync(
            Guid projectId,
            string projectRoot,
            ScheduledPlan plan,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Delete takes a plan id string, while create and replace take the full plan.
        /// </summary>
        Task<bool> DeleteAsync(
            Guid projectId,
            string projectRoot,
            string planId,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a signature from the project root; the members below keep a recorded signature per
        /// project id and expose an empty-signature value.
        /// </summary>
        Task<string> GetSignatureAsync(string projectRoot, CancellationToken cancellationToken = default);

        string EmptySignature { get; }
        string GetRecordedSignature(Guid projectId);
        void RecordSignature(Guid projectId, string signature);
    }
}
