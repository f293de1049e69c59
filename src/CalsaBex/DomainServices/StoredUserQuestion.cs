using CalsaBex.Models;

namespace CalsaBex.DomainServices;

/// <summary>
/// Local-store question payload.
/// </summary>
public sealed class StoredUserQuestion : MessageUserQuestionDto
{
    /// <summary>
    /// This is stored alongside the question fields inherited from the base class.
    /// </summary>
    public MessageMode Mode { get; set; }
}
