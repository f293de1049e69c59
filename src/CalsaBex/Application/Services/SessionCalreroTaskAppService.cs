/*
 * Exposes calrero task session creation to HTTP callers and turns its outcomes into HTTP errors.
 * CreateCalreroTask passes the request and the current user id to the creation service. A request
 * exception from that service becomes a 400. A successful result returns its session, and any
 * other result throws an API failure. The legacy entry point delegates unchanged, and the two
 * private helpers forward to static members of the concrete creation service.
 */
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Sessions;
using CalsaBex.Application.DTOs;
using CalsaBex.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Users;

namespace CalsaBex.Application.Services;

public sealed class SessionCalreroTaskAppService : ISessionCalreroTaskAppService
{
    private readonly ICalreroTaskSessionCreationService _calreroTaskSessionCreationService;
    private readonly IServiceProvider _serviceProvider;

    public SessionCalreroTaskAppService(
        ICalreroTaskSessionCreationService calreroTaskSessionCreationService,
        IServiceProvider serviceProvider)
    {
        _calreroTaskSessionCreationService = calreroTaskSessionCreationService;
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Resolved on every access. It is null when no ICurrentUser is registered or the user has no
    /// id, and that null goes to CreateAsync as is.
    /// </summary>
    private Guid? CurrentUserId => _serviceProvider.GetService<ICurrentUser>()?.Id;

    public async Task<SessionResponseDto> CreateCalreroTask(CreateCalreroTaskSessionRequest request, CancellationToken cancellationToken = default)
    {
        CalreroTaskSessionCreationResult result;
        try
        {
            result = await _calreroTaskSessionCreationService.CreateAsync(
                request,
                CurrentUserId,
                cancellationToken: cancellationToken);
        }
        catch (SessionCreationRequestException ex)
        {
            throw new BadHttpRequestException(ex.Message, StatusCodes.Status400BadRequest);
        }

        if (result.Succeeded)
        {
            // This relies on Session being set whenever Succeeded is true; the null-forgiving
            // operator only silences the compiler warning.
            return result.Session!;
        }

        // A missing payload becomes an empty dictionary, so ApiFailure.Create never receives null.
        var payload = result.FailurePayload ?? new Dictionary<string, object?>();
        // Only 404 is kept. Any other status collapses to 400, so a FailureStatusCode of 409
        // yields 400.
        throw ApiFailure.Create(result.FailureStatusCode == StatusCodes.Status404NotFound
            ? StatusCodes.Status404NotFound
            : StatusCodes.Status400BadRequest, payload);
    }

    public Task<SessionResponseDto> CreateLegacyCalreroTask(CreateCalreroTaskSessionRequest request, CancellationToken cancellationToken = default)
    {
        // Same creation path and error mapping as CreateCalreroTask.
        return CreateCalreroTask(request, cancellationToken);
    }

    /// <summary>
    /// Rethrows the shared validator's request error as a 400, matching CreateCalreroTask.
    /// </summary>
    private static void ValidateDraftImageLinks(string? content, IReadOnlyList<SessionMessageImageRefDto>? draftImageRefs)
    {
        try
        {
            CalreroTaskSessionCreationService.ValidateDraftImageLinks(content, draftImageRefs);
        }
        catch (SessionCreationRequestException ex)
        {
            throw new BadHttpRequestException(ex.Message, StatusCodes.Status400BadRequest);
        }
    }

    private static Dictionary<string, string?> BuildChatImageRefsMetadata(IReadOnlyList<SessionMessageImageRefDto>? imageRefs)
    {
        return CalreroTaskSessionCreationService.BuildChatImageRefsMetadata(imageRefs);
    }
}
