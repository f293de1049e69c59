/*
 * Lists sagas over gRPC, optionally filtered by a project id. The id is parsed and validated
 * before the saga overview service is called, and the service's result is converted by the mapper.
 */
using System;
using Grpc.Core;
using GrpcContracts = CalsaBex.HttpApi.GrpcContracts.Project.V1;
using CalsaBex.Application.Contracts.Sagas;

namespace CalsaBex.Web.GrpcServices.Project;

public sealed class SagaOverviewGrpcService : GrpcContracts.SagaOverviewService.SagaOverviewServiceBase
{
    private readonly ISagaOverviewAppService _sagas;
    private readonly GrpcMessageMapper _mapper;

    public SagaOverviewGrpcService(ISagaOverviewAppService sagas, GrpcMessageMapper mapper)
    {
        _sagas = sagas;
        _mapper = mapper;
    }

    public override async Task<GrpcContracts.ListSagasResponse> ListSagas(
        GrpcContracts.ListSagasRequest request,
        ServerCallContext context)
    {
        // A missing project_id passes null to ListAsync. One that is present but empty, not a
        // GUID, or Guid.Empty is rejected rather than treated as absent.
        Guid? projectId = request.HasProjectId ? ParseProjectId(request.ProjectId) : null;
        var result = await _sagas.ListAsync(projectId, context.CancellationToken);
        return _mapper.ToMessage<GrpcContracts.ListSagasResponse>(result);
    }

    private static Guid ParseProjectId(string value)
    {
        if (!Guid.TryParse(value, out var projectId) || projectId == Guid.Empty)
        {
            throw new Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest",
                "project_id must be a valid registered project ID.");
        }

        return projectId;
    }
}
