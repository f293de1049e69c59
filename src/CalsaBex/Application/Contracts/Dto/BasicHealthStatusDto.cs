/*
 * Basic health status, defaulting to "healthy", with a timestamp and optional service name and
 * error text.
 */
namespace CalsaBex.Application.Contracts.Dto;

public class BasicHealthStatusDto
{
    public string Status { get; set; } = "healthy";

    public DateTime Timestamp { get; set; }

    public string? Service { get; set; }

    public string? Error { get; set; }
}
