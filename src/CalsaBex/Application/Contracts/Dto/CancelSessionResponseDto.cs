/*
 * Reports the outcome of cancelling a session in a form Orleans can serialize.
 */
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class CancelSessionResponseDto
{
    [Id(0)]
    public string SessionId { get; set; } = string.Empty;

    [Id(1)]
    public bool Success { get; set; }

    [Id(2)]
    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// Nullable, so a response can leave this count unset instead of reporting zero.
    /// </summary>
    [Id(3)]
    public int? MessagesCleared { get; set; }
}
