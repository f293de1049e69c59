/*
 * String error codes for Steam operations. Each one is the "PCode.Steam." prefix plus a reason:
 * validation, disabled, incomplete config, timeout, rate limiting or unavailability.
 */
using System.Collections.Concurrent;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application;

public static class SteamErrorCodes
{
    public const string Validation = "PCode.Steam.Validation";
    public const string Disabled = "PCode.Steam.Disabled";
    /// <summary>
    /// Distinct from Disabled: this one names a configuration that is present but incomplete.
    /// </summary>
    public const string ConfigIncomplete = "PCode.Steam.ConfigIncomplete";
    public const string Timeout = "PCode.Steam.Timeout";
    public const string RateLimited = "PCode.Steam.RateLimited";
    public const string Unavailable = "PCode.Steam.Unavailable";
}
