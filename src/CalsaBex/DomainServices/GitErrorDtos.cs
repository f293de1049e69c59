/*
 * Error body shape: the response wraps one detail holding a code, a message and optional details.
 */
namespace CalsaBex.DomainServices;

public class GitErrorDetail
{
    public string Code { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string Details { get; set; }
}

public class GitErrorResponse
{
    public GitErrorDetail Error { get; set; } = new();
}
