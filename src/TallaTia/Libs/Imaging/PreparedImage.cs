namespace TallaTia.Libs.Imaging;

/// <summary>
/// The result of one image conversion attempt.
/// </summary>
/// <param name="Outcome">Tells the caller whether the returned bytes are usable and why.</param>
/// <param name="MediaType">Media type of the returned bytes, or <see langword="null"/> when there is none.</param>
/// <param name="Bytes">Converted or source bytes.</param>
/// <param name="OriginalByteLength">Length of the source bytes as supplied.</param>
/// <param name="PreparedByteLength">Length of <see cref="Bytes"/>.</param>
/// <param name="Reason">Short diagnostic for the non-converted outcomes.</param>
public sealed record PreparedImage(
    ModelImageOutcome Outcome,
    string? MediaType,
    ReadOnlyMemory<byte> Bytes,
    long OriginalByteLength,
    long PreparedByteLength,
    string? Reason)
{
    /// <summary>
    /// Whether <see cref="Bytes"/> may be used as image evidence; <see langword="false"/> only for <see cref="ModelImageOutcome.NotPreparable"/>.
    /// </summary>
    public bool IsUsable => Outcome != ModelImageOutcome.NotPreparable;

    /// <inheritdoc/>
    public override string ToString() =>
        $"PreparedImage {{ Outcome = {Outcome}, MediaType = {MediaType ?? "(none)"}, OriginalByteLength = {OriginalByteLength}, PreparedByteLength = {PreparedByteLength} }}";
}
