/*
 * Reports a session cancellation. CancelledAt defaults to the UTC time the object is created.
 */
namespace CalsaBex.Application.Contracts.Sessions;

public class CancelSessionResponseDto
{
    public string SessionId { get; set; } = string.Empty;
    public string? RunId { get; set; }
    public string Status { get; set; } = string.Empty;
    public DateTime CancelledAt { get; set; } = DateTime.UtcNow;
}
