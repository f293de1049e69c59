namespace TallaTia.Libs.Imaging;

/// <summary>A conversion failure carrying one of the documented <see cref="AvifErrorCode"/> values.</summary>
public sealed class AvifConversionException : Exception
{
    public AvifConversionException(AvifErrorCode errorCode, string message, Exception? innerException = null)
        : base(message, innerException)
    {
        ErrorCode = errorCode;
    }

    public AvifErrorCode ErrorCode { get; }
}
