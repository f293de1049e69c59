/*
 * Maps the coordination area's lock error codes to gRPC status codes through the
 * IGrpcBusinessErrorTable shape of an area name plus a read-only lookup. Bad lock id, owner or
 * reason become InvalidArgument, a full queue becomes ResourceExhausted, and holder, epoch or
 * requisition conflicts become FailedPrecondition.
 */
using System.Collections.Generic;
using Grpc.Core;

namespace CalsaBex.Web.GrpcServices.Coordination;

public sealed class CoordinationGrpcErrorTable:IGrpcBusinessErrorTable
{
    public string Area => "coordination";

    /// <summary>
    /// The dictionary uses the default ordinal string comparer, so a code matches only with exact
    /// casing, and any code not listed has no entry here.
    /// </summary>
    public IReadOnlyDictionary<string,StatusCode> Codes { get; } = new Dictionary<string,StatusCode>
        {
            ["PCode.Lock.InvalidLockId"]=StatusCode.InvalidArgument,
            ["PCode.Lock.InvalidOwner"]=StatusCode.InvalidArgument,
            ["PCode.Lock.InvalidReason"]=StatusCode.InvalidArgument,
            ["PCode.Lock.QueueFull"]=StatusCode.ResourceExhausted,
            ["PCode.Lock.NotHolder"]=StatusCode.FailedPrecondition,
            ["PCode.Lock.EpochMismatch"]=StatusCode.FailedPrecondition,
            ["PCode.Lock.Requisitioned"]=StatusCode.FailedPrecondition
        };
}
