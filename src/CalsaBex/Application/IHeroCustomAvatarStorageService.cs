/*
 * Declares storage of shared custom hero avatars: upload from a stream with a file name, an
 * optional content type and a size, read or delete one by avatar id, and resolve its content by id
 * and an integer size.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application;

public interface IHeroCustomAvatarStorageService
{
    /// <summary>
    /// The content type may be null, and the file size is passed separately from the stream.
    /// </summary>
    Task<HeroCustomAvatarDto> UploadAsync(
        Stream stream,
        string fileName,
        string? contentType,
        long fileSize,
        CancellationToken cancellationToken = default);

    Task<HeroCustomAvatarDto> GetSharedAvatarAsync(
        string avatarId,
        CancellationToken cancellationToken = default);

    Task DeleteSharedAvatarAsync(
        string avatarId,
        CancellationToken cancellationToken = default);

    Task<HeroCustomAvatarContentDescriptor> ResolveContentAsync(
        string avatarId,
        int size,
        CancellationToken cancellationToken = default);
}
