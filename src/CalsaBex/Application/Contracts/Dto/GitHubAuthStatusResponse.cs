/*
 * Reports the GitHub sign-in state. It gives where the credentials come from, whether gh is
 * available, the user and scopes, and, on failure, an error code with a remediation command, link
 * and message. IsAuthenticated is nullable here, so it can be left unset.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class GitHubAuthStatusResponse
{
    [Id(0)] public string AuthSource { get; set; } = string.Empty;
    [Id(1)] public bool GhAvailable { get; set; }
    [Id(2)] public bool? IsAuthenticated { get; set; }
    [Id(3)] public GitHubUserInfo? User { get; set; }
    [Id(4)] public List<string> Scopes { get; set; } = [];
    [Id(5)] public string ErrorCode { get; set; } = string.Empty;
    [Id(6)] public string? Error { get; set; }
    [Id(7)] public string RemediationCommand { get; set; } = string.Empty;
    [Id(8)] public string RemediationUrl { get; set; } = string.Empty;
    [Id(9)] public string RemediationMessage { get; set; } = string.Empty;
}
