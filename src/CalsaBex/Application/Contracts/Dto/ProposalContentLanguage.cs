/*
 * Checks a proposal content language code against a fixed set and returns the trimmed code, or
 * throws ArgumentException naming the caller's parameter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.Json.Serialization;
using Orleans;
using Orleans.Serialization;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

public static class ProposalContentLanguage
{
    /// <summary>
    /// The default string comparer is ordinal and case-sensitive, so "en-US" passes and "en-us" is
    /// rejected.
    /// </summary>
    private static readonly HashSet<string> SupportedLanguages =
    [
        "zh-CN",
        "zh-Hant",
        "en-US",
        "ja-JP",
        "ko-KR",
        "de-DE",
        "fr-FR",
        "es-ES",
        "pt-BR",
        "ru-RU"
    ];

    public static string Normalize(string? value, string parameterName)
    {
        // Null, empty and whitespace-only input fails here, before any trimming.
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentException(
                "Proposal content language is required.",
                parameterName);
        }

        // Only the trimmed form is checked and returned, so " ja-JP " yields "ja-JP"; the error
        // message quotes the untrimmed input.
        var normalized = value.Trim();
        if (!SupportedLanguages.Contains(normalized))
        {
            throw new ArgumentException(
                $"Unsupported proposal content language '{value}'.",
                parameterName);
        }

        return normalized;
    }
}
