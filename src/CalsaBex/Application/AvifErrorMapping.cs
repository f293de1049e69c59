using CalsaBex.DomainServices;
using TallaTia.Libs.Imaging;
using Volo.Abp;

namespace CalsaBex.Application;

/// <summary>
/// Turns AVIF conversion failures into the exceptions that the hero avatar and session background image callers
/// report: a missing AVIF runtime is told apart from an unreadable, oversized or failed source.
/// </summary>
internal static class AvifErrorMapping
{
    internal static Exception ToHeroException(AvifConversionException exception)
        => new UserFriendlyException(
            exception.ErrorCode switch
            {
                AvifErrorCode.UnsupportedSourceFormat or AvifErrorCode.CorruptSource => "Hero avatar image could not be read.",
                AvifErrorCode.SourceTooLarge or AvifErrorCode.DimensionsTooLarge => "Hero avatar image is too large.",
                AvifErrorCode.NativeRuntimeUnavailable => "AVIF encoding is not available on this server.",
                _ => "Hero avatar image could not be converted to AVIF."
            },
            innerException: exception);

    /// <summary>Returns <paramref name="exception"/> itself when it is no AVIF conversion failure.</summary>
    internal static Exception ToSessionException(Exception exception)
    {
        if (exception is not AvifConversionException conversion)
        {
            return exception;
        }

        return conversion.ErrorCode switch
        {
            AvifErrorCode.NativeRuntimeUnavailable => new BusinessException(
                SessionBackgroundImageErrorCodes.AvifUnavailable, "AVIF encoding is not available on this server.", innerException: conversion),
            AvifErrorCode.UnsupportedSourceFormat or AvifErrorCode.CorruptSource => new BusinessException(
                SessionBackgroundImageErrorCodes.InvalidFileType, "The image could not be read.", innerException: conversion),
            AvifErrorCode.SourceTooLarge or AvifErrorCode.DimensionsTooLarge => new BusinessException(
                SessionBackgroundImageErrorCodes.FileTooLarge, "The image is too large.", innerException: conversion),
            _ => new BusinessException(
                SessionBackgroundImageErrorCodes.ProcessingFailed, "The image could not be converted to AVIF.", innerException: conversion)
        };
    }
}
