/*
 * Adds hero scenario favorite endpoints to the scenarios gRPC service. Every endpoint except
 * listing wraps its app-service call in Call. Call turns KeyNotFoundException,
 * InvalidOperationException and ArgumentException into a BusinessException whose code is the
 * message text before the first colon. Rename, update, delete and apply pass the client's
 * ExpectedVersion for optimistic checks. Create, update and apply also pass live roster versions
 * built by ExpectedLive, which refuses a missing value.
 */
#pragma warning disable CS1591
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Google.Protobuf;
using Grpc.Core;
using GrpcContracts = CalsaBex.HttpApi.GrpcContracts.Hero.V1;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp;

namespace CalsaBex.Web.GrpcServices.Hero;

public sealed partial class HeroScenariosGrpcService
{
    /// <summary>
    /// Listing is not wrapped in Call, so the three exception types reach the caller unconverted
    /// here.
    /// </summary>
    public override async Task<GrpcContracts.ListHeroScenarioFavoritesResponse> ListHeroScenarioFavorites(GrpcContracts.ListHeroScenarioFavoritesRequest request, ServerCallContext context)
    {
        var result=await _hero.ListHeroScenarioFavoritesAsync();
        return _mapper.ToResponse<GrpcContracts.ListHeroScenarioFavoritesResponse>(result);
    }

    public override async Task<GrpcContracts.GetHeroScenarioFavoriteResponse> GetHeroScenarioFavorite(GrpcContracts.GetHeroScenarioFavoriteRequest request, ServerCallContext context)
    {
        var result=await Call(()=>_hero.GetHeroScenarioFavoriteAsync(request.Id));
        return _mapper.ToResponse<GrpcContracts.GetHeroScenarioFavoriteResponse>(result);
    }

    public override async Task<GrpcContracts.CreateHeroScenarioFavoriteResponse> CreateHeroScenarioFavorite(GrpcContracts.CreateHeroScenarioFavoriteRequest request, ServerCallContext context)
    {
        var result=await Call(()=>_hero.CreateHeroScenarioFavoriteAsync(request.Name,ExpectedLive(request.ExpectedLive)));
        return _mapper.ToResponse<GrpcContracts.CreateHeroScenarioFavoriteResponse>(result);
    }

    public override async Task<GrpcContracts.RenameHeroScenarioFavoriteResponse> RenameHeroScenarioFavorite(GrpcContracts.RenameHeroScenarioFavoriteRequest request, ServerCallContext context)
    {
        var result=await Call(()=>_hero.RenameHeroScenarioFavoriteAsync(request.Id,request.Name,request.ExpectedVersion));
        return _mapper.ToResponse<GrpcContracts.RenameHeroScenarioFavoriteResponse>(result);
    }

    public override async Task<GrpcContracts.UpdateHeroScenarioFavoriteResponse> UpdateHeroScenarioFavorite(GrpcContracts.UpdateHeroScenarioFavoriteRequest request, ServerCallContext context)
    {
        var result=await Call(()=>_hero.UpdateHeroScenarioFavoriteAsync(request.Id,request.ExpectedVersion,ExpectedLive(request.ExpectedLive)));
        return _mapper.ToResponse<GrpcContracts.UpdateHeroScenarioFavoriteResponse>(result);
    }

    public override async Task<GrpcContracts.DeleteHeroScenarioFavoriteResponse> DeleteHeroScenarioFavorite(GrpcContracts.DeleteHeroScenarioFavoriteRequest request, ServerCallContext context)
    {
        // Delete yields no data, so the response is built directly with Result=true once the call
        // finishes without throwing.
        await Call(()=>_hero.DeleteHeroScenarioFavoriteAsync(request.Id,request.ExpectedVersion));
        return new() { Result=true };
    }

    public override async Task<GrpcContracts.ApplyHeroScenarioFavoriteResponse> ApplyHeroScenarioFavorite(GrpcContracts.ApplyHeroScenarioFavoriteRequest request, ServerCallContext context)
    {
        var result=await Call(()=>_hero.ApplyHeroScenarioFavoriteAsync(request.Id,request.ExpectedVersion,ExpectedLive(request.ExpectedLive)));
        return _mapper.ToResponse<GrpcContracts.ApplyHeroScenarioFavoriteResponse>(result);
    }

    /// <summary>
    /// A null message throws "favorite-configuration-conflict". Otherwise the protobuf map is
    /// copied into a dictionary with an ordinal comparer, so keys differing only in case stay
    /// distinct. Protobuf map keys are unique, so ToDictionary meets no duplicates.
    /// </summary>
    private static HeroScenarioFavoritePreconditionDto ExpectedLive(GrpcContracts.HeroScenarioFavoriteLiveVersionsDto? expectedLive)
    {
        if (expectedLive==null) throw new BusinessException("favorite-configuration-conflict","Expected live roster versions are required.");
        return new() { VersionsByKey=expectedLive.VersionsByKey.ToDictionary(x=>x.Key,x=>x.Value,StringComparer.Ordinal) };
    }

    /// <summary>
    /// The exception is matched with `is`, so subclasses such as ArgumentNullException are
    /// converted too, and every other exception passes through unchanged. For example, the message
    /// "favorite-not-found: id 7" gives the code "favorite-not-found" and keeps the full message. A
    /// message with no colon becomes the code in full.
    /// </summary>
    private static async Task<T> Call<T>(Func<Task<T>> action)
    {
        try { return await action(); }
        catch(Exception ex) when (ex is KeyNotFoundException||ex is InvalidOperationException||ex is ArgumentException) { throw new BusinessException(ex.Message.Split(':',2)[0],ex.Message); }
    }

    /// <summary>
    /// This is the non-generic twin for calls that return no value, such as delete, and it applies
    /// the same exception-to-code mapping.
    /// </summary>
    private static async Task Call(Func<Task> action)
    {
        try { await action(); }
        catch(Exception ex) when (ex is KeyNotFoundException||ex is InvalidOperationException||ex is ArgumentException) { throw new BusinessException(ex.Message.Split(':',2)[0],ex.Message); }
    }
}
