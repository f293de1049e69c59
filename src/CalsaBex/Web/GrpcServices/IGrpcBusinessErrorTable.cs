/*
 * Maps an area's business error codes to gRPC status codes.
 */
using System.Collections.Generic;
using Grpc.Core;

namespace CalsaBex.Web.GrpcServices;

public interface IGrpcBusinessErrorTable
{
    string Area { get; }

    IReadOnlyDictionary<string, StatusCode> Codes { get; }
}
