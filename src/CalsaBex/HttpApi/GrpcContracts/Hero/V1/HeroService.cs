#pragma warning disable 0414, 1591, 8981
#region Designer generated code

using grpc = global::Grpc.Core;
namespace CalsaBex.HttpApi.GrpcContracts.Hero.V1;

#region Services

public static partial class HeroService
{
    /// <summary>
    /// This fully qualified name forms the first half of every call path, for example
    /// "/tallatia.hero.v1.HeroService/ListHeroes". Client and server must use the same string, so
    /// renaming it breaks existing clients.
    /// </summary>
    static readonly string __ServiceName = "tallatia.hero.v1.HeroService";

    /// <summary>
    /// Static initializers run in textual order, so __ServiceName above is already set here; moving
    /// it below these fields would pass null into every Method constructor. The marshaller fields
    /// read here must likewise be initialized earlier, since a null marshaller makes the
    /// constructor throw. ListHeroesRequest registers no properties, so the client sends an empty
    /// message.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.ListHeroesRequest, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.ListHeroesResponse> __Method_ListHeroes = new grpc::Method<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.ListHeroesRequest, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.ListHeroesResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ListHeroes",
        __Marshaller_tallatia_hero_v1_ListHeroesRequest,
        __Marshaller_tallatia_hero_v1_ListHeroesResponse);

    /// <summary>
    /// The server dispatches on the full path built from service and method names, here
    /// "/tallatia.hero.v1.HeroService/GetHero". Changing the "GetHero" literal on only one side
    /// makes calls fail with an unimplemented status. The request registers only Id.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.GetHeroRequest, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.GetHeroResponse> __Method_GetHero = new grpc::Method<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.GetHeroRequest, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.GetHeroResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetHero",
        __Marshaller_tallatia_hero_v1_GetHeroRequest,
        __Marshaller_tallatia_hero_v1_GetHeroResponse);

    /// <summary>
    /// According to the registration table in HeroReflection, the request carries a single Body
    /// field and the response a single Result field.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.CreateHeroRequest, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.CreateHeroResponse> __Method_CreateHero = new grpc::Method<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.CreateHeroRequest, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.CreateHeroResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CreateHero",
        __Marshaller_tallatia_hero_v1_CreateHeroRequest,
        __Marshaller_tallatia_hero_v1_CreateHeroResponse);

    /// <summary>
    /// Has the same Body-in, Result-out shape as CreateHero. Because the method is unary, the whole
    /// batch travels in one request and the reply arrives only once, with no partial results
    /// streamed back.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.BatchCreateHeroesRequest, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.BatchCreateHeroesResponse> __Method_BatchCreateHeroes = new grpc::Method<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.BatchCreateHeroesRequest, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.BatchCreateHeroesResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "BatchCreateHeroes",
        __Marshaller_tallatia_hero_v1_BatchCreateHeroesRequest,
        __Marshaller_tallatia_hero_v1_BatchCreateHeroesResponse);

    /// <summary>
    /// Unlike CreateHero, the request registers Id alongside Body. A Method instance is immutable,
    /// so this one field serves every concurrent call on client and server.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.UpdateHeroRequest, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.UpdateHeroResponse> __Method_UpdateHero = new grpc::Method<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.UpdateHeroRequest, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.UpdateHeroResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "UpdateHero",
        __Marshaller_tallatia_hero_v1_UpdateHeroRequest,
        __Marshaller_tallatia_hero_v1_UpdateHeroResponse);

    /// <summary>
    /// DeleteHeroResponse registers no properties, so a successful delete returns an empty message
    /// and any failure can be reported only through the call status.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.DeleteHeroRequest, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.DeleteHeroResponse> __Method_DeleteHero = new grpc::Method<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.DeleteHeroRequest, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.DeleteHeroResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "DeleteHero",
        __Marshaller_tallatia_hero_v1_DeleteHeroRequest,
        __Marshaller_tallatia_hero_v1_DeleteHeroResponse);

    /// <summary>
    /// Shares the Id-in, Result-out shape of GetHero; only the "CloneHero" name string tells the
    /// server which handler to run.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.CloneHeroRequest, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.CloneHeroResponse> __Method_CloneHero = new grpc::Method<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.CloneHeroRequest, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.CloneHeroResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CloneHero",
        __Marshaller_tallatia_hero_v1_CloneHeroRequest,
        __Marshaller_tallatia_hero_v1_CloneHeroResponse);

    /// <summary>
    /// The request's Limit is registered both as a property and as a oneof. A client that leaves it
    /// unset therefore sends nothing for it, and the server can tell that apart from an explicit
    /// zero.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.GetHeroRealtimeDashboardRequest, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.GetHeroRealtimeDashboardResponse> __Method_GetHeroRealtimeDashboard = new grpc::Method<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.GetHeroRealtimeDashboardRequest, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.GetHeroRealtimeDashboardResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetHeroRealtimeDashboard",
        __Marshaller_tallatia_hero_v1_GetHeroRealtimeDashboardRequest,
        __Marshaller_tallatia_hero_v1_GetHeroRealtimeDashboardResponse);

    /// <summary>
    /// Takes an empty request like ListHeroes, and the response registers Result as its only field.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.ListSharedCustomAvatarsRequest, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.ListSharedCustomAvatarsResponse> __Method_ListSharedCustomAvatars = new grpc::Method<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.ListSharedCustomAvatarsRequest, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.ListSharedCustomAvatarsResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ListSharedCustomAvatars",
        __Marshaller_tallatia_hero_v1_ListSharedCustomAvatarsRequest,
        __Marshaller_tallatia_hero_v1_ListSharedCustomAvatarsResponse);

    /// <summary>
    /// Unlike DeleteHero, the response carries Result, and the request names the avatar through
    /// AvatarId rather than Id.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.DeleteSharedCustomAvatarRequest, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.DeleteSharedCustomAvatarResponse> __Method_DeleteSharedCustomAvatar = new grpc::Method<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.DeleteSharedCustomAvatarRequest, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.DeleteSharedCustomAvatarResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "DeleteSharedCustomAvatar",
        __Marshaller_tallatia_hero_v1_DeleteSharedCustomAvatarRequest,
        __Marshaller_tallatia_hero_v1_DeleteSharedCustomAvatarResponse);

    /// <summary>
    /// Like CreateHero, the request wraps its data in a single Body field and the response returns
    /// a single Result field. ReorderSharedCustomAvatarsDto registers AvatarIds as its only
    /// property.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.ReorderSharedCustomAvatarsRequest, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.ReorderSharedCustomAvatarsResponse> __Method_ReorderSharedCustomAvatars = new grpc::Method<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.ReorderSharedCustomAvatarsRequest, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.ReorderSharedCustomAvatarsResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ReorderSharedCustomAvatars",
        __Marshaller_tallatia_hero_v1_ReorderSharedCustomAvatarsRequest,
        __Marshaller_tallatia_hero_v1_ReorderSharedCustomAvatarsResponse);

    /// <summary>
    /// ApplyHeroAvatarRotationDto registers GroupKeys, AllowRepeat and Assignments, and the
    /// response's Result is the only field returned to the caller.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.ApplyHeroAvatarRotationRequest, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.ApplyHeroAvatarRotationResponse> __Method_ApplyHeroAvatarRotation = new grpc::Method<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.ApplyHeroAvatarRotationRequest, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.ApplyHeroAvatarRotationResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ApplyHeroAvatarRotation",
        __Marshaller_tallatia_hero_v1_ApplyHeroAvatarRotationRequest,
        __Marshaller_tallatia_hero_v1_ApplyHeroAvatarRotationResponse);

    /// <summary>
    /// The request registers no properties. HeroAvatarRotationSettingsDto registers GroupKeys and
    /// AllowRepeat, the same names as in ApplyHeroAvatarRotationDto but without Assignments.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.GetHeroAvatarRotationSettingsRequest, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.GetHeroAvatarRotationSettingsResponse> __Method_GetHeroAvatarRotationSettings = new grpc::Method<global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.GetHeroAvatarRotationSettingsRequest, global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.GetHeroAvatarRotationSettingsResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetHeroAvatarRotationSettings",
        __Marshaller_tallatia_hero_v1_GetHeroAvatarRotationSettingsRequest,
        __Marshaller_tallatia_hero_v1_GetHeroAvatarRotationSettingsResponse);

    /// <summary>Service descriptor</summary>
    public static global::Google.Protobuf.Reflection.ServiceDescriptor Descriptor
    {
        // Picks the service by position, not by name, so it relies on this service being the first
        // one in the file descriptor. The result belongs to the shared descriptor owned by
        // HeroReflection, which is built on first access.
        get { return global::CalsaBex.HttpApi.GrpcContracts.Hero.V1.HeroReflection.Descriptor.Services[0]; }
    }
}

#endregion
#endregion
