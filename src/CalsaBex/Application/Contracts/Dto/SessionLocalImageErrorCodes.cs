/*
 * Error codes for reading a session's local image; SessionNotFound sits at the session level,
 * while the rest share the PCode.Session.LocalImage prefix.
 */
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Contracts.Dto;

public static class SessionLocalImageErrorCodes
{
    public const string SessionNotFound = "PCode.Session.NotFound";
    public const string InvalidPath = "PCode.Session.LocalImage.InvalidPath";
    public const string NotFound = "PCode.Session.LocalImage.NotFound";
    public const string UnsupportedFormat = "PCode.Session.LocalImage.UnsupportedFormat";
    public const string TooLarge = "PCode.Session.LocalImage.TooLarge";
}
