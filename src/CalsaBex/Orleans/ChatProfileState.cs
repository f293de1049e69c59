using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// Represents persisted chat profile settings.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.ChatProfileState")]
public class ChatProfileState
{
    /// <summary>
    /// Gets or sets the user nickname.
    /// </summary>
    [Id(0)]
    public string? Nickname { get; set; }

    /// <summary>
    /// Gets or sets the owner ID of the avatar image.
    /// </summary>
    [Id(1)]
    public string? AvatarOwnerId { get; set; }

    /// <summary>
    /// Gets or sets the avatar image ID.
    /// </summary>
    [Id(2)]
    public string? AvatarImageId { get; set; }

    /// <summary>
    /// Gets or sets the last update timestamp.
    /// </summary>
    [Id(3)]
    public DateTimeOffset? UpdatedAt { get; set; }
}
