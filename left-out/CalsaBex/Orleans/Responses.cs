using System;
using System.Collections.Generic;
using CalsaBex.ClaudeHelper;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Represents a response from a Claude execution.
/// </summary>
[GenerateSerializer]
public class ExecutorResponse : IExecutorMetadataResponse
{
    /// <summary>
    /// The session ID associated with this response.
    /// </summary>
    [Id(0)]
    public string SessionId { get; set; } = Guid.NewGuid().ToString();

    /// <summary>
    /// The activity ID that initiated this request.
    /// </summary>
    [Id(1)]
    public Guid? ActivityID { get; set; }

    /// <summary>
    /// The text content of the response.
    /// </summary>
    [Id(2)]
    public virtual string Text { get; set; } = string.Empty;

    #region Result Summary
    /// <summary>
    /// Duration of the execution in milliseconds.
    /// </summary>
    [Id(3)]
    public virtual double? DurationMs { get; set; }

    /// <summary>
    /// API response time in milliseconds.
    /// </summary>
    [Id(4)]
    public virtual double? DurationApiMs { get; set; }

    /// <summary>
    /// Number of turns in the session.
    /// </summary>
    [Id(5)]
    public virtual int? NumberOfTurn { get; set; }

    /// <summary>
    /// The LLM provider that handled this request.
    /// </summary>
    [Id(6)]
    public virtual string? Provider { get; set; }

    /// <summary>
    /// Total cost in USD for the execution.
    /// </summary>
    [Id(7)]
    public virtual double? TotalCostUsd { get; set; }

    /// <summary>
    /// The stop reason for the Claude response (e.g., "end_turn", "tool_use") when HTTP 200 but execution stopped
    /// </summary>
    [Id(8)]
    public virtual string? StopReason { get; set; }

    /// <summary>
    /// The 'is_error' field from the API response for HTTP 200 responses
    /// </summary>
    [Id(9)]
    public virtual bool? IsError { get; set; }
    #endregion

    #region Token Usage
    /// <summary>
    /// Number of input tokens consumed.
    /// </summary>
    [Id(10)]
    public virtual int? InputTokens { get; set; }

    /// <summary>
    /// Number of output tokens generated.
    /// </summary>
    [Id(11)]
    public virtual int? OutputTokens { get; set; }

    /// <summary>
    /// Number of tokens read from cache.
    /// </summary>
    [Id(12)]
    public virtual int? CacheReadInputTokens { get; set; }
   #endregion


    #region Error
    /// <summary>
    /// Indicates whether the request completed successfully.
    /// </summary>
    [Id(13)]
    public virtual bool Success { get; set; }

    /// <summary>
    /// Error type if request failed (e.g., "network_error", "timeout", "server_error", "http_error", "client_error").
    /// This classification is determined by the ClaudeHelper framework.
    /// </summary>
    [Id(14)]
    public virtual string? ErrorType { get; set; }

    /// <summary>
    /// HTTP status code if applicable.
    /// </summary>
    [Id(15)]
    public virtual int? StatusCode { get; set; }

    /// <summary>
    /// Error message for failed requests.
    /// </summary>
    [Id(16)]
    public virtual string? Error { get; set; }
    #endregion

    #region Raw Response
    /// <summary>
    /// The raw response data from the LLM provider (JSON string).
    /// </summary>
    [Id(17)]
    public virtual Dictionary<string, string?>? RawResponseData { get; set; }
    #endregion

    #region Session Ownership
    /// <summary>
    /// Hierarchical session owner ID (User -> Groups -> Channels -> ThreadIds[])
    /// </summary>
    [Id(18)]
    public SessionOwner? Owner { get; set; }

    /// <summary>
    /// Whether the session is currently expired
    /// </summary>
    [Id(19)]
    public virtual bool IsExpired { get; set; }

    /// <summary>
    /// Whether there's an active generation in progress
    /// </summary>
    [Id(20)]
    public virtual bool HasActiveGeneration { get; set; }
    #endregion

}

/// <summary>
/// Represents a response from Pi execution.
/// </summary>
[GenerateSerializer]
public class PiResponse : ExecutorResponse
{
    /// <summary>
    /// Content text from Pi's response.
    /// </summary>
    [Id(0)]
    public override string Text { get; set; } = string.Empty;
}

/// <summary>
/// Represents a response from OpenCode execution.
/// </summary>
[GenerateSerializer]
public class OpenCodeResponse : ExecutorResponse
{
    /// <summary>
    /// Content text from OpenCode's response.
    /// </summary>
    [Id(0)]
    public override string Text { get; set; } = string.Empty;
}
