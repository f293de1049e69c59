/*
 * Answers a request for description-optimization memory by normalizing the inputs into a query,
 * loading that project's stored snapshot, retrieving matches from it and building a context, and
 * also forwards candidate writes to the store. The store, retriever and context builder are
 * injected and called in that order, each step consuming the previous step's output. A blank
 * project path short-circuits both operations without calling the store.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.DomainServices.ProposalDescriptionMemory
{
    public class ProposalDescriptionMemoryService : IProposalDescriptionMemoryService
    {
        private readonly IProposalDescriptionMemoryContextBuilder _contextBuilder;
        private readonly IProposalDescriptionMemoryRetriever _retriever;
        private readonly IProposalDescriptionMemoryStore _store;

        public ProposalDescriptionMemoryService(
            IProposalDescriptionMemoryStore store,
            IProposalDescriptionMemoryRetriever retriever,
            IProposalDescriptionMemoryContextBuilder contextBuilder)
        {
            _store = store;
            _retriever = retriever;
            _contextBuilder = contextBuilder;
        }

        public async Task<DescriptionOptimizationMemoryContext> GetContextAsync(
            string projectPath,
            string title,
            string description,
            string locale,
            string optimizationDirection = null,
            CancellationToken cancellationToken = default)
        {
            // A null, empty or whitespace path returns null without touching the store, the same
            // result a caller gets when the built context has no content.
            if (string.IsNullOrWhiteSpace(projectPath))
            {
                return null;
            }

            var query = BuildQuery(projectPath, title, description, locale, optimizationDirection);
            // The snapshot is loaded by the normalized path held in the query rather than by the
            // raw projectPath argument.
            var snapshot = await _store.LoadProjectAsync(query.ProjectPath, cancellationToken);
            var result = await _retriever.RetrieveAsync(snapshot, query, cancellationToken);
            var context = _contextBuilder.Build(result, query);
            // Callers receive null instead of an empty context whenever the builder found nothing
            // to include.
            return context.HasContent ? context : null;
        }

        public Task SaveCandidateAsync(
            ProposalDescriptionMemoryCandidateWriteRequest request,
            CancellationToken cancellationToken = default)
        {
            // Writes with a blank project path are dropped by returning an already completed task,
            // so awaiting callers never see a store call.
            return string.IsNullOrWhiteSpace(request.ProjectPath)
                ? Task.CompletedTask
                : _store.SaveCandidateAsync(request, cancellationToken);
        }

        internal static ProposalDescriptionMemoryQuery BuildQuery(
            string projectPath,
            string title,
            string description,
            string locale,
            string optimizationDirection = null)
        {
            var normalizedProjectPath = ProposalDescriptionProjectKey.NormalizeProjectPath(projectPath);
            // Keywords merges title, description and optimization direction, while TitleKeywords
            // and OptimizationKeywords are each extracted from their own text alone, and
            // repository names come only from the description.
            return new ProposalDescriptionMemoryQuery
            {
                ProjectPath = normalizedProjectPath,
                ProjectKey = ProposalDescriptionProjectKey.Resolve(normalizedProjectPath),
                ProjectName = Path.GetFileName(normalizedProjectPath),
                Title = title,
                Description = description,
                Locale = locale,
                Keywords = ProposalDescriptionMemoryTextAnalyzer.ExtractKeywords(title, description, optimizationDirection),
                TitleKeywords = ProposalDescriptionMemoryTextAnalyzer.ExtractKeywords(title),
                RepositoryNames = ProposalDescriptionMemoryTextAnalyzer.ExtractRepositoryNames(description),
                OptimizationDirection = optimizationDirection,
                OptimizationKeywords = ProposalDescriptionMemoryTextAnalyzer.ExtractKeywords(optimizationDirection)
            };
        }
    }
}
