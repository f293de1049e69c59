using System.Collections.Generic;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts;

/// <summary>
/// Service for reading version indices and channel-scoped version metadata.
/// </summary>
public interface IChannelVersionService
{
    /// <summary>
    /// Get the latest version for a specific release channel.
    /// </summary>
    /// <param name="channel">Channel name (stable, canary) or playtest slug (playtest/{slug}).</param>
    /// <returns>Latest channel version descriptor.</returns>
    Task<ChannelVersionDto> GetLatestVersionAsync(string channel);

    /// <summary>
    /// The channel argument accepts the same forms as GetLatestVersionAsync.
    /// </summary>
    Task<List<ChannelVersionDto>> GetAllVersionsAsync(string channel);

    /// <summary>
    /// Returns a pass or fail flag for the channel's version ordering and gives no detail about
    /// which entry failed.
    /// </summary>
    Task<bool> ValidateChannelOrderingAsync(string channel);

    Task<List<string>> GetAvailableChannelsAsync();

    /// <summary>
    /// Get all version indices across all channels.
    /// </summary>
    /// <returns>Map of version indices.</returns>
    Task<VersionIndexDto> GetVersionIndexAsync();
}
