namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// The managed code editor implementations: "code-server" and "code-serve-web".
/// </summary>
public static class VsCodeServerImplementationIds
{
    public const string CodeServer = "code-server";
    public const string CodeServeWeb = "code-serve-web";

    /// <summary>
    /// Trims and lower-cases the id; a blank or unknown id becomes the fallback.
    /// </summary>
    public static string Normalize(string? implementationId, string fallback)
    {
        var normalized = implementationId?.Trim().ToLowerInvariant();
        return normalized is CodeServer or CodeServeWeb ? normalized : fallback;
    }
}
