/*
 * Wraps unary and server-streaming gRPC handlers so that an escaping exception leaves as an
 * RpcException carrying a google.rpc.Status with one packed ErrorDetail. Exceptions already
 * encoded that way pass through untouched. Everything else goes to Translate, which uses Classify
 * to pick a status code, a client-facing message and an optional business code, resolving business
 * codes through GrpcBusinessErrorRegistry. Translate then logs at a level chosen by that code and
 * attaches BusinessException.Data as a protobuf Struct. Client-streaming and duplex calls are not
 * overridden and keep the base pass-through.
 */
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using Google.Protobuf.WellKnownTypes;
using Google.Rpc;
using Grpc.Core;
using Grpc.Core.Interceptors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Logging;
using CalsaBex.HttpApi.GrpcContracts.Common.V1;
using Volo.Abp;
using Volo.Abp.Authorization;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Validation;

namespace CalsaBex.Web.GrpcServices;

/// <summary>
/// Converts application exceptions into complete <c>google.rpc.Status</c> messages carrying an
/// <see cref="ErrorDetail"/> with the business code and optional data. Exceptions that already carry
/// such a status are passed through unchanged.
/// </summary>
public sealed class GrpcStatusInterceptor : Interceptor
{
    /// <summary>
    /// Web defaults camelCase property names but leave dictionary keys as written. The enum
    /// converter writes enum values in Data as their names, so a value Pending becomes the string
    /// "Pending" rather than a number.
    /// </summary>
    private static readonly JsonSerializerOptions StructJson = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() }
    };

    private readonly GrpcBusinessErrorRegistry _registry;
    private readonly ILogger<GrpcStatusInterceptor> _logger;

    public const string InternalMessage = "An internal error occurred.";

    public GrpcStatusInterceptor(GrpcBusinessErrorRegistry registry, ILogger<GrpcStatusInterceptor> logger)
    {
        _registry = registry;
        _logger = logger;
    }

    /// <inheritdoc />
    public override async Task<TResponse> UnaryServerHandler<TRequest, TResponse>(
        TRequest request, ServerCallContext context, UnaryServerMethod<TRequest, TResponse> continuation)
    {
        // The filter skips only RpcExceptions that already hold status details. A bare
        // RpcException is still translated: it keeps its own code and message and gains an
        // ErrorDetail with an empty code.
        try { return await continuation(request, context); }
        catch (Exception exception) when (exception is not RpcException || !IsStatusProto(exception)) { throw Translate(exception, context); }
    }

    /// <inheritdoc />
    public override async Task ServerStreamingServerHandler<TRequest, TResponse>(
        TRequest request, IServerStreamWriter<TResponse> responseStream, ServerCallContext context,
        ServerStreamingServerMethod<TRequest, TResponse> continuation)
    {
        try { await continuation(request, responseStream, context); }
        catch (Exception exception) when (exception is not RpcException || !IsStatusProto(exception)) { throw Translate(exception, context); }
    }

    /// <summary>
    /// Maps an exception to a <see cref="StatusCode"/>, a message and a business code, logs it, and builds an
    /// <see cref="RpcException"/> whose status details hold an <see cref="ErrorDetail"/>. Authorization failures
    /// become <see cref="StatusCode.PermissionDenied"/> for authenticated callers and
    /// <see cref="StatusCode.Unauthenticated"/> otherwise.
    /// </summary>
    public RpcException Translate(Exception exception, ServerCallContext context)
    {
        var (statusCode, detail, businessCode) = Classify(exception, context);
        // Data is converted only for a BusinessException with at least one entry. If conversion
        // fails, ToStruct returns null and the status is sent without data.
        var data = exception is BusinessException { Data.Count: > 0 } business ? ToStruct(business) : null;

        // Internal failures are logged with the full exception because the client only sees
        // InternalMessage. Cancellations are logged as information, and every other code is logged
        // as a warning with the business code, or "-" when there is none.
        if (statusCode == StatusCode.Internal)
            _logger.LogError(exception, "Unhandled exception in gRPC call {Method}", context.Method);
        else if (statusCode == StatusCode.Cancelled)
            _logger.LogInformation("gRPC call {Method} was cancelled", context.Method);
        else
            _logger.LogWarning("gRPC call {Method} failed with {StatusCode} ({BusinessCode})",
                context.Method, statusCode, businessCode ?? "-");

        var status = new Google.Rpc.Status { Code = (int)statusCode, Message = detail };
        // The code field is always set, falling back to an empty string when Classify produced no
        // business code.
        var detailPayload = new ErrorDetail
        {
            Code = businessCode ?? string.Empty,
        };
        if (data is not null) detailPayload.Data = data;
        status.Details.Add(Any.Pack(detailPayload));
        return status.ToRpcException();
    }

    private static Struct? ToStruct(BusinessException exception)
    {
        try
        {
            // Keys are turned into strings with ToString. If two keys give the same text,
            // ToDictionary throws, and the catch below drops all the data. For example, Data
            // {"Limit": 5} becomes the Struct {"Limit": 5}.
            var dictionary = exception.Data.Keys.Cast<object>().ToDictionary(key => key.ToString()!, key => exception.Data[key]);
            return Struct.Parser.ParseJson(JsonSerializer.Serialize(dictionary, StructJson));
        }
        catch (Exception)
        {
            // Metadata is useful but secondary; serializing/parsing it must not mask the original business error.
            return null;
        }
    }

    /// <summary>
    /// Branches are tested top to bottom and the first match wins, so an exception that fits
    /// several branches takes the earliest one.
    /// </summary>
    private (StatusCode, string, string?) Classify(Exception exception, ServerCallContext context)
    {
        if (exception is RpcException rpc) return (rpc.StatusCode, rpc.Status.Detail, null);
        // This also covers TaskCanceledException, which derives from OperationCanceledException.
        if (exception is OperationCanceledException) return (StatusCode.Cancelled, "The operation was cancelled.", null);
        // The registry chooses the status code for the business code, while the exception's
        // message and code reach the client unchanged.
        if (exception is BusinessException business) return (_registry.Resolve(business.Code), business.Message, business.Code);
        if (exception is AbpValidationException) return (StatusCode.InvalidArgument, exception.Message, null);
        if (exception is EntityNotFoundException or KeyNotFoundException) return (StatusCode.NotFound, exception.Message, null);
        if (exception is AbpAuthorizationException authorization)
        {
            // A missing identity counts as unauthenticated because the comparison with true fails
            // on null.
            var authenticated = context.GetHttpContext().User.Identity?.IsAuthenticated == true;
            return (authenticated ? StatusCode.PermissionDenied : StatusCode.Unauthenticated, exception.Message, authorization.Code);
        }
        if (exception is BadHttpRequestException { StatusCode: StatusCodes.Status413PayloadTooLarge }) return (StatusCode.ResourceExhausted, exception.Message, null);
        // Network failures and timeouts report a fixed message, so the original exception text is
        // not sent to the client.
        if (exception is HttpRequestException or TimeoutException) return (StatusCode.Unavailable, "A dependency is unavailable.", null);
        return (StatusCode.Internal, InternalMessage, null);
    }

    /// <summary>
    /// Returns true when the exception already carries an encoded <c>google.rpc.Status</c> with at least one detail.
    /// </summary>
    private static bool IsStatusProto(Exception exception) => exception is RpcException rpc
        && rpc.GetRpcStatus()?.Details.Count > 0;
}
