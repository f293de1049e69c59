/*
 * Handles scope-suggestion calls over gRPC by translating the protobuf request into application
 * DTOs, awaiting ISessionScopeAppService with the call's cancellation token, and copying the
 * result back into protobuf messages. The private static mappers do the conversion by hand.
 * Optional proto fields become null when their Has* flag is unset, and nullable DTO values are
 * written to proto fields only when present. A malformed project id is rejected with an
 * InvalidArgument RpcException while the input DTO is built, before the service is called.
 */
namespace CalsaBex.Web.GrpcServices.Session;

using Grpc.Core;
using HttpApi.GrpcContracts.Session.V1;
using Application.Contracts;
using Application.Contracts.Dto.ScopeSuggestion;
using Google.Protobuf;
using System.Linq;
using Proto = CalsaBex.HttpApi.GrpcContracts.Session.V1;
using ScopeCandidateDto = CalsaBex.Application.Contracts.Dto.ScopeSuggestion.ScopeCandidateDto;
using ScopeSuggestionItemDto = CalsaBex.Application.Contracts.Dto.ScopeSuggestion.ScopeSuggestionItemDto;
using ScopeDirectoryLayeringDto = CalsaBex.Application.Contracts.Dto.ScopeSuggestion.ScopeDirectoryLayeringDto;

public sealed class SessionScopeGrpcService(ISessionScopeAppService scope)
    : SessionScopeService.SessionScopeServiceBase
{
    public override async Task<SuggestScopeSelectionResponse> SuggestScopeSelection(SuggestScopeSelectionRequest r, ServerCallContext context)
    {
        var token = context.CancellationToken;
        // RequestText falls back to an empty string, so the service is never given a null text. An
        // empty or whitespace project id becomes null.
        var input = new ScopeSuggestionRequestDto
        {
            RequestText = r.RequestText ?? string.Empty,
            ProjectId = ParseOptionalProjectId(r.ProjectId),
            Candidates = r.Candidates.Select(ToCandidate).ToList(),
            Locale = r.HasLocale ? r.Locale : null,
            IncludeOtherProjects = r.IncludeOtherProjects,
        };
        var result = await scope.SuggestScopeSelectionAsync(input, token);
        return new SuggestScopeSelectionResponse
        {
            Result = new SuggestScopeSelectionResultDto
            {
                Summary = result.Summary,
                Editable = { result.Editable.Select(ToProto) },
                Reference = { result.Reference.Select(ToProto) },
                Matched = result.Matched,
                Truncated = result.Truncated,
                DroppedCount = result.DroppedCount,
                Layering = result.Layering is null ? null : ToProto(result.Layering),
            },
        };
    }

    private static ScopeCandidateDto ToCandidate(Proto.ScopeCandidateDto candidate)
    {
        return new ScopeCandidateDto
        {
            Kind = candidate.Kind,
            Id = candidate.Id,
            Name = candidate.Name,
            Path = candidate.HasPath ? candidate.Path : null,
            Description = candidate.HasDescription ? candidate.Description : null,
            CanEdit = candidate.CanEdit,
            Hint = candidate.HasHint ? candidate.Hint : null,
            Keywords = candidate.Keywords.ToList(),
            Avoid = candidate.HasAvoid ? candidate.Avoid : null,
            OwnerProjectId = candidate.HasOwnerProjectId ? candidate.OwnerProjectId : null,
            OwnerProjectName = candidate.HasOwnerProjectName ? candidate.OwnerProjectName : null,
        };
    }

    private static Proto.ScopeSuggestionItemDto ToProto(ScopeSuggestionItemDto item)
    {
        var proto = new Proto.ScopeSuggestionItemDto
        {
            Kind = item.Kind,
            Id = item.Id,
            Reason = item.Reason,
        };
        // Protobuf string setters throw on null, so the owner fields are assigned only when the
        // DTO has them and otherwise stay unset.
        if (item.OwnerProjectId is not null)
        {
            proto.OwnerProjectId = item.OwnerProjectId;
        }
        if (item.OwnerProjectName is not null)
        {
            proto.OwnerProjectName = item.OwnerProjectName;
        }
        return proto;
    }

    private static Proto.ScopeDirectoryLayeringDto ToProto(ScopeDirectoryLayeringDto layering)
    {
        return new Proto.ScopeDirectoryLayeringDto
        {
            ProjectCards = layering.ProjectCards,
            ExpandedProjects = layering.ExpandedProjects,
            RepositoryCards = layering.RepositoryCards,
            OmittedEntries = layering.OmittedEntries,
            TruncatedByEntries = layering.TruncatedByEntries,
            TruncatedByBudget = layering.TruncatedByBudget,
        };
    }

    /// <summary>
    /// Empty or whitespace input yields null. Otherwise the text must parse as a GUID: "not-a-guid"
    /// throws InvalidArgument, while a well-formed GUID is returned parsed.
    /// </summary>
    private static Guid? ParseOptionalProjectId(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        if (!Guid.TryParse(value, out var parsed))
        {
            throw new RpcException(new Status(StatusCode.InvalidArgument, "project_id must be a GUID."));
        }
        return parsed;
    }
}
