/*
 * Exposes execute, start and archive validation for a session by Guid. Each method loads the
 * session snapshot, rebuilds the Session from it and calls the matching OpenSpecValidationService
 * method. Any exception from rebuilding or validation is logged and replaced by a 500 failure with
 * a generic message. Only execute validation also receives a working directory.
 */
using CalsaBex.Application.Contracts;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans;
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Volo.Abp;

namespace CalsaBex.Application.Services;

public sealed class SessionValidationAppService : ISessionValidationAppService
{
    private readonly global::Orleans.IGrainFactory _grainFactory;
    private readonly OpenSpecValidationService _openSpecValidationService;
    private readonly ILogger<SessionValidationAppService> _logger;

    public SessionValidationAppService(
        global::Orleans.IGrainFactory grainFactory,
        OpenSpecValidationService openSpecValidationService,
        ILogger<SessionValidationAppService> logger)
    {
        _grainFactory = grainFactory;
        _openSpecValidationService = openSpecValidationService;
        _logger = logger;
    }

    public async Task<OpenspecValidationResultDto> ValidateExecute(Guid sessionId)
    {
        var id = SessionId.New(sessionId);
        // The snapshot is loaded outside the try, so a missing session surfaces as its 404 and is
        // not converted into the 500 below.
        var snapshot = await SessionServiceSupport.RequireSnapshotAsync(_grainFactory, id);
        try
        {
            // A null or empty working directory falls back to the project path. A whitespace-only
            // value is kept, because IsNullOrEmpty does not treat it as empty.
            var workingDirectory = string.IsNullOrEmpty(snapshot.WorkingDirectory)
                ? snapshot.ProjectPath
                : snapshot.WorkingDirectory;
            return await _openSpecValidationService.ValidateExecuteAsync(
                SessionServiceSupport.RehydrateSession(snapshot),
                workingDirectory);
        }
        catch (Exception ex)
        {
            // The original exception is logged here because the caller only ever sees the generic
            // message.
            _logger.LogError(
                ex,
                "Failed to validate execute for session {SessionId}",
                sessionId);
            throw ApiFailure.Create(
                500,
                new CalsaBex.Application.Contracts.Dto.ErrorDto { Error = "Failed to validate session" });
        }
    }

    public async Task<OpenspecValidationResultDto> ValidateStart(Guid sessionId)
    {
        var id = SessionId.New(sessionId);
        var snapshot = await SessionServiceSupport.RequireSnapshotAsync(_grainFactory, id);
        try
        {
            // Start validation gets the rebuilt session alone, with no directory argument.
            return await _openSpecValidationService.ValidateStartAsync(
                SessionServiceSupport.RehydrateSession(snapshot));
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Failed to validate start for session {SessionId}",
                sessionId);
            throw ApiFailure.Create(
                500,
                new CalsaBex.Application.Contracts.Dto.ErrorDto { Error = "Failed to validate session" });
        }
    }

    public async Task<OpenspecValidationResultDto> ValidateArchive(Guid sessionId)
    {
        var id = SessionId.New(sessionId);
        var snapshot = await SessionServiceSupport.RequireSnapshotAsync(_grainFactory, id);
        try
        {
            // Same pattern as start validation: the session alone, with a 404 before the try and a
            // 500 after it.
            return await _openSpecValidationService.ValidateArchiveAsync(
                SessionServiceSupport.RehydrateSession(snapshot));
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Failed to validate archive for session {SessionId}",
                sessionId);
            throw ApiFailure.Create(
                500,
                new CalsaBex.Application.Contracts.Dto.ErrorDto { Error = "Failed to validate session" });
        }
    }
}
