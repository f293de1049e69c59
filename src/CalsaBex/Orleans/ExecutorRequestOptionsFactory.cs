/*
 * Turns per-request string settings into AI request options, or null when the map is missing or
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalsaBex.ClaudeHelper.AI.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Converts request-scoped provider settings into AI request options.
/// </summary>
internal static class ExecutorRequestOptionsFactory
{
    public static AIRequestOptions? Create(Dictionary<string, string>? requestSettings)
    {
        if (requestSettings is null || requestSettings.Count == 0)
        {
            return null;
        }

        // Copies into a new ordinal-keyed map with each value boxed as object.
        return new AIRequestOptions
        {
            Settings = requestSettings.ToDictionary(pair => pair.Key, pair => (object)pair.Value, StringComparer.Ordinal)
        };
    }
}
