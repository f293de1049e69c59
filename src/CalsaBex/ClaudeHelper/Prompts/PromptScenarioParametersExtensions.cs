using System;
using System.Collections.Generic;
using System.Linq;
using CalsaBex.ClaudeHelper.Prompts.Models;

namespace CalsaBex.ClaudeHelper.Prompts
{
    /// <summary>
    /// Prompt template validation extensions.
    /// </summary>
    public static class PromptScenarioParametersExtensions
    {
        /// <summary>
        /// Validates that the provided parameters match the expected parameters for a prompt template.
        /// </summary>
        /// <param name="promptTemplate">The prompt template with metadata.</param>
        /// <param name="providedParameters">The parameter names that will be provided.</param>
        /// <returns>A validation result indicating whether all required parameters are present.</returns>
        public static PromptParameterValidationResult ValidateParameters(
            this PromptTemplate promptTemplate,
            IEnumerable<string> providedParameters)
        {
            var requiredParams = promptTemplate.GetRequiredParameters();
            var optionalParams = promptTemplate.GetOptionalParameters();
            // Provided names are matched case-insensitively, and names differing only in case
            // collapse into one entry, so "Title" and "title" count once and only the first
            // spelling is kept.
            var providedParamSet = new HashSet<string>(providedParameters, StringComparer.OrdinalIgnoreCase);

            var missingRequired = requiredParams.Where(p => !providedParamSet.Contains(p)).ToList();
            // A provided name is unexpected only when it is in neither the required nor the
            // optional list, so a supplied optional name is never reported here.
            var unexpected = providedParamSet.Where(p => !requiredParams.Contains(p, StringComparer.OrdinalIgnoreCase) && !optionalParams.Contains(p, StringComparer.OrdinalIgnoreCase)).ToList();

            // A template without metadata is reported under the name "unknown", and with no
            // declared parameters every provided name counts as unexpected.
            return new PromptParameterValidationResult(
                promptTemplate.Metadata?.Scenario ?? "unknown",
                missingRequired,
                unexpected,
                requiredParams.ToList(),
                optionalParams.ToList());
        }

        /// <summary>
        /// Validates that the provided parameters match the expected parameters for a prompt template.
        /// </summary>
        /// <param name="promptTemplate">The prompt template with metadata.</param>
        /// <param name="parameters">The actual parameters that will be provided.</param>
        /// <returns>A validation result indicating whether all required parameters are present.</returns>
        public static PromptParameterValidationResult ValidateParameters(
            this PromptTemplate promptTemplate,
            IDictionary<string, object>? parameters)
        {
            // A null dictionary is treated as an empty set, so every required parameter is
            // reported missing and nothing is unexpected.
            return promptTemplate.ValidateParameters(parameters?.Keys ?? Enumerable.Empty<string>());
        }

        /// <summary>
        /// Gets the expected parameter names for a prompt template.
        /// </summary>
        /// <param name="promptTemplate">The prompt template with metadata.</param>
        /// <returns>An array of all expected parameter names.</returns>
        public static string[] GetExpectedParameters(this PromptTemplate promptTemplate)
        {
            // A null template, null metadata or null parameter list gives an empty array instead
            // of throwing. The result holds required and optional names alike.
            return promptTemplate?.Metadata?.Parameters == null
                ? Array.Empty<string>()
                : promptTemplate.Metadata.Parameters.Select(p => p.Name).ToArray();
        }

        /// <summary>
        /// Gets only the required parameter names for a prompt template.
        /// </summary>
        /// <param name="promptTemplate">The prompt template with metadata.</param>
        /// <returns>An array of required parameter names.</returns>
        public static string[] GetRequiredParameters(this PromptTemplate promptTemplate)
        {
            // Same null handling as GetExpectedParameters; only entries flagged Required are
            // returned.
            return promptTemplate?.Metadata?.Parameters == null
                ? Array.Empty<string>()
                : promptTemplate.Metadata.Parameters
                    .Where(p => p.Required)
                    .Select(p => p.Name)
                    .ToArray();
        }

        /// <summary>
        /// Gets only the optional parameter names for a prompt template.
        /// </summary>
        /// <param name="promptTemplate">The prompt template with metadata.</param>
        /// <returns>An array of optional parameter names.</returns>
        public static string[] GetOptionalParameters(this PromptTemplate promptTemplate)
        {
            // Same null handling; this is the complement of GetRequiredParameters, so together
            // they cover every declared name.
            return promptTemplate?.Metadata?.Parameters == null
                ? Array.Empty<string>()
                : promptTemplate.Metadata.Parameters
                    .Where(p => !p.Required)
                    .Select(p => p.Name)
                    .ToArray();
        }

        [Obsolete("Use ValidateParameters with PromptTemplate instead for metadata-based validation.")]
        public static string[] GetExpectedParameters(this PromptScenario scenario)
        {
            // These lists hold every accepted name, optional ones included. A name is required
            // only if it is absent from the matching GetOptionalParameters list, so both switches
            // must be changed together. An unlisted scenario throws.
            return scenario switch
            {
                PromptScenario.OptimizeProposalBundle => new[] { "title", "description", "hasCustomTitle" },
                PromptScenario.SessionAnnotationProcessing => new[] { "sessionId", "annotations" },
                PromptScenario.ConversationTitleOptimization => new[] { "currentTitle", "firstUserMessage", "scenarioSettings" },
                PromptScenario.ConvertToProposalCalreroSkill => new[] { "sessionTitle", "projectId" },
                PromptScenario.SmartScopeSelection => new[] { "requestText", "candidates", "scenarioSettings" },
                PromptScenario.OpenspecV1Explore => new[] { "planningDirectionInstructions" },
                PromptScenario.OpenspecV1New => new[] { "changeName", "changeDescription", "planningDirectionInstructions" },
                PromptScenario.OpenspecV1Apply => new[] { "changeName" },
                PromptScenario.OpenspecV1Ff => new[] { "changeName", "changeDescription", "planningDirectionInstructions" },
                PromptScenario.OpenspecV1Archive => new[] { "changeName" },
                _ => throw new ArgumentOutOfRangeException(nameof(scenario), $"Unknown scenario: {scenario}")
            };
        }

        [Obsolete("Use GetOptionalParameters with PromptTemplate instead for metadata-based validation.")]
        public static string[] GetOptionalParameters(this PromptScenario scenario)
        {
            // An unlisted scenario gets an empty array here rather than an exception. Where every
            // expected name is also listed as optional, as for ConvertToProposalCalreroSkill and the
            // Openspec scenarios, the scenario has no required parameters.
            return scenario switch
            {
                PromptScenario.ConversationTitleOptimization => new[] { "scenarioSettings" },
                PromptScenario.ConvertToProposalCalreroSkill => new[] { "sessionTitle", "projectId" },
                PromptScenario.SmartScopeSelection => new[] { "scenarioSettings" },
                PromptScenario.OpenspecV1Explore => new[] { "planningDirectionInstructions" },
                PromptScenario.OpenspecV1New => new[] { "changeName", "changeDescription", "planningDirectionInstructions" },
                PromptScenario.OpenspecV1Apply => new[] { "changeName" },
                PromptScenario.OpenspecV1Ff => new[] { "changeName", "changeDescription", "planningDirectionInstructions" },
                PromptScenario.OpenspecV1Archive => new[] { "changeName" },
                _ => Array.Empty<string>()
            };
        }

        [Obsolete("Use ValidateParameters with PromptTemplate instead for metadata-based validation.")]
        public static PromptParameterValidationResult ValidateParameters(
            this PromptScenario scenario,
            IEnumerable<string> providedParameters)
        {
            var expectedParams = scenario.GetExpectedParameters();
            var optionalParams = scenario.GetOptionalParameters();
            var providedParamSet = new HashSet<string>(providedParameters, StringComparer.OrdinalIgnoreCase);

            // Required means expected minus optional. For ConversationTitleOptimization,
            // currentTitle and firstUserMessage are required and scenarioSettings is not, so
            // providing only currentTitle reports firstUserMessage missing.
            var missingRequired = expectedParams.Where(p => !optionalParams.Contains(p, StringComparer.OrdinalIgnoreCase)).Where(p => !providedParamSet.Contains(p)).ToList();
            // The expected list already contains the optional names, so optional names are never
            // unexpected.
            var unexpected = providedParamSet.Where(p => !expectedParams.Contains(p, StringComparer.OrdinalIgnoreCase)).ToList();

            return new PromptParameterValidationResult(
                scenario,
                missingRequired,
                unexpected,
                expectedParams.Except(optionalParams).ToList(),
                optionalParams.ToList());
        }

        [Obsolete("Use ValidateParameters with PromptTemplate instead for metadata-based validation.")]
        public static PromptParameterValidationResult ValidateParameters(
            this PromptScenario scenario,
            IDictionary<string, object>? parameters)
        {
            // A null dictionary validates as an empty set of names.
            return scenario.ValidateParameters(parameters?.Keys ?? Enumerable.Empty<string>());
        }
    }
}
