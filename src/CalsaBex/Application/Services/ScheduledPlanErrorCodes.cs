/*
 * Error code strings for scheduled plans, whose suffixes carry the HTTP statuses 400, 404, 409 and
 * 503.
 */
namespace CalsaBex.Application.Services;

public static class ScheduledPlanErrorCodes
{
    public const string BadRequest = "PCode.Grpc.Http400";
    public const string NotFound = "PCode.Grpc.Http404";
    public const string Conflict = "PCode.Grpc.Http409";
    public const string ServiceUnavailable = "PCode.Grpc.Http503";
}
