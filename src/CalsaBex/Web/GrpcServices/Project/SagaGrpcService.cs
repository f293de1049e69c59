/*
 * Serves saga summaries and individual saga files over gRPC. The project id and file kind are
 * validated before the saga app service is called with the call's cancellation token. Summaries
 * are converted with the message mapper. File responses are assembled by hand, with the file kind
 * translated from the gRPC enum to the domain enum on the way in and back again on the way out.
 */
using System;
using Grpc.Core;
using GrpcContracts = CalsaBex.HttpApi.GrpcContracts.Project.V1;
using CalsaBex.Application.Contracts.Sagas;
using Volo.Abp;

namespace CalsaBex.Web.GrpcServices.Project;

public sealed class SagaGrpcService : GrpcContracts.SagaService.SagaServiceBase
{
    private readonly ISagaAppService _sagas;
    private readonly GrpcMessageMapper _mapper;

    public SagaGrpcService(ISagaAppService sagas, GrpcMessageMapper mapper)
    {
        _sagas = sagas;
        _mapper = mapper;
    }

    public override async Task<GrpcContracts.GetSagaSummaryResponse> GetSagaSummary(
        GrpcContracts.GetSagaSummaryRequest request,
        ServerCallContext context)
    {
        // The project id arrives as a string; text that is not a GUID and Guid.Empty both fail
        // with PCode.Grpc.InvalidRequest, while the saga id is passed on unchecked.
        if (!Guid.TryParse(request.ProjectId, out var projectId) || projectId == Guid.Empty)
        {
            throw new BusinessException("PCode.Grpc.InvalidRequest",
                "project_id must be a valid registered project ID.");
        }

        var result = await _sagas.GetSagaSummaryAsync(projectId, request.SagaId, context.CancellationToken);
        return _mapper.ToResponse<GrpcContracts.GetSagaSummaryResponse>(result);
    }

    public override async Task<GrpcContracts.GetSagaFileResponse> GetSagaFile(
        GrpcContracts.GetSagaFileRequest request,
        ServerCallContext context)
    {
        if (!Guid.TryParse(request.ProjectId, out var projectId) || projectId == Guid.Empty)
        {
            throw new BusinessException("PCode.Grpc.InvalidRequest",
                "project_id must be a valid registered project ID.");
        }

        // Only the four named kinds are accepted; any other value of the gRPC enum, including
        // numbers outside its named members, is rejected as an invalid request.
        var kind = request.Kind switch
        {
            GrpcContracts.SagaFileKind.Goal => SagaFileKind.Goal,
            GrpcContracts.SagaFileKind.Research => SagaFileKind.Research,
            GrpcContracts.SagaFileKind.Acceptance => SagaFileKind.Acceptance,
            GrpcContracts.SagaFileKind.Progress => SagaFileKind.Progress,
            _ => throw new BusinessException("PCode.Grpc.InvalidRequest",
                "kind must name one of goal, research, acceptance or progress.")
        };

        var result = await _sagas.GetSagaFileAsync(projectId, request.SagaId, kind, context.CancellationToken);
        return new GrpcContracts.GetSagaFileResponse
        {
            Result = new GrpcContracts.SagaFile
            {
                SagaId = result.SagaId,
                Kind = ToProto(result.Kind),
                Exists = result.Exists,
                Content = result.Content
            }
        };
    }

    /// <summary>
    /// Maps the domain kind back for the response; a kind outside the four known values throws
    /// ArgumentOutOfRangeException rather than a business exception.
    /// </summary>
    private static GrpcContracts.SagaFileKind ToProto(SagaFileKind kind)
    {
        return kind switch
        {
            SagaFileKind.Goal => GrpcContracts.SagaFileKind.Goal,
            SagaFileKind.Research => GrpcContracts.SagaFileKind.Research,
            SagaFileKind.Acceptance => GrpcContracts.SagaFileKind.Acceptance,
            SagaFileKind.Progress => GrpcContracts.SagaFileKind.Progress,
            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "Unsupported Saga file kind.")
        };
    }
}
