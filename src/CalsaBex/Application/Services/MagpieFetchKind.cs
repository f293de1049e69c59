/*
 * Classifies the outcome of a Magpie fetch: one success value, Empty, and five other outcome
 * kinds.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Services;

public enum MagpieFetchKind
{
    Success,
    Empty,
    Unauthorized,
    Unreachable,
    NotRecognized,
    InvalidResponse,
    DisabledUpstream,
}
