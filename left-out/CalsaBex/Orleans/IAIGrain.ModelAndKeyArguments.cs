/*
 * Declares an Orleans grain contract for AI text generation whose calls each carry their own model
 * name and API key, and may run up to two hours before the caller times out.
 */
using System.Threading.Tasks;
using Orleans;

namespace CalsaBex.Orleans
{

    /// <summary>
    /// Grains are addressed by a string key, so callers using the same key reach the same
    /// activation.
    /// </summary>
    public interface IAIGrain : IGrainWithStringKey
    {
        // Title generation
        [ResponseTimeout("02:00:00")]
        Task<string> GenerateTitleAsync(string model, string apiKey, string systemPrompt);

        // Proposal name generation
        [ResponseTimeout("02:00:00")]
        Task<string> GenerateProposalNameAsync(string model, string apiKey, string systemPrompt);

        // Description optimization
        [ResponseTimeout("02:00:00")]
        Task<string> OptimizeDescriptionAsync(
            string model,
            string apiKey,
            string currentDescription,
            bool includeProjectName,
            bool includeProposalName,
            string projectName,
            string proposalName);
    }

}
