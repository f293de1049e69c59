using System;
using System.Collections.Generic;
using System.Linq;

namespace CalsaBex.ClaudeHelper.Prompts
{
    /// <summary>
    /// Represents the result of validating prompt parameters.
    /// </summary>
    public sealed class PromptParameterValidationResult
    {
        /// <summary>
        /// Gets the prompt scenario name that was validated.
        /// </summary>
        public string ScenarioName { get; }

        /// <summary>
        /// Gets a value indicating whether all required parameters are present.
        /// </summary>
        public bool IsValid => MissingRequiredParameters.Count == 0;

        /// <summary>
        /// Gets the missing required parameters.
        /// </summary>
        public IReadOnlyList<string> MissingRequiredParameters { get; }

        /// <summary>
        /// Gets the unexpected parameters that are not in the scenario definition.
        /// </summary>
        public IReadOnlyList<string> UnexpectedParameters { get; }

        /// <summary>
        /// Gets the required parameters for the scenario.
        /// </summary>
        public IReadOnlyList<string> RequiredParameters { get; }

        /// <summary>
        /// Gets the optional parameters for the scenario.
        /// </summary>
        public IReadOnlyList<string> OptionalParameters { get; }

        /// <summary>
        /// Initializes a new instance of <see cref="PromptParameterValidationResult"/>.
        /// </summary>
        public PromptParameterValidationResult(
            string scenarioName,
            IEnumerable<string> missingRequiredParameters,
            IEnumerable<string> unexpectedParameters,
            IEnumerable<string> requiredParameters,
            IEnumerable<string> optionalParameters)
        {
            // The scenario name is stored as given, without a null check.
            ScenarioName = scenarioName;
            // Each sequence is copied into a new list here, so a lazy query is enumerated exactly
            // once and later changes to the caller's collections do not alter the result.
            MissingRequiredParameters = missingRequiredParameters.ToList().AsReadOnly();
            UnexpectedParameters = unexpectedParameters.ToList().AsReadOnly();
            RequiredParameters = requiredParameters.ToList().AsReadOnly();
            OptionalParameters = optionalParameters.ToList().AsReadOnly();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PromptParameterValidationResult"/>.
        /// </summary>
        [Obsolete("Use constructor with scenarioName string instead.")]
        public PromptParameterValidationResult(
            PromptScenario scenario,
            IEnumerable<string> missingRequiredParameters,
            IEnumerable<string> unexpectedParameters,
            IEnumerable<string> requiredParameters,
            IEnumerable<string> optionalParameters)
            : this(scenario.ToString(), missingRequiredParameters, unexpectedParameters, requiredParameters, optionalParameters)
        {
        }

        /// <summary>
        /// Returns a detailed error message if validation fails, or a success message if validation passes.
        /// </summary>
        public string GetErrorMessage()
        {
            var messages = new List<string>();

            // Only missing required parameters make IsValid false. Unexpected ones are still
            // listed in the message but do not fail validation.
            if (MissingRequiredParameters.Count > 0)
            {
                messages.Add($"Missing required parameters: {string.Join(", ", MissingRequiredParameters)}");
            }

            if (UnexpectedParameters.Count > 0)
            {
                messages.Add($"Unexpected parameters: {string.Join(", ", UnexpectedParameters)}");
            }

            // Missing a and b plus unexpected x gives "Missing required parameters: a, b;
            // Unexpected parameters: x".
            return messages.Count > 0 ? string.Join("; ", messages) : "Validation passed";
        }
    }
}
