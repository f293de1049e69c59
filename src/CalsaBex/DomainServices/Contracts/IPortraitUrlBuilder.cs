namespace CalsaBex.DomainServices.Contracts;

/// <summary>
/// Resolves display URLs for stored portraits. Portrait <b>unique ids</b> store <b>file names</b>
/// (with extension) that exist under each platform's portrait folder.
/// </summary>
public interface IPortraitUrlBuilder
{
    /// <summary>
    /// Relative path for the client base URL combination (e.g. Unity <c>BaseUrl</c>).
    /// Champions use <c>portrait/champions/&lt;file&gt;</c>; monsters use <c>portrait/monsters/&lt;file&gt;</c>.
    /// </summary>
    string? RelativeClientPath(string? softKey);

    /// <summary>Absolute URL when <paramref name="requestBaseUrl"/> is present; otherwise the relative path.</summary>
    string? AbsoluteUrl(string? requestBaseUrl, string? softKey);

    /// <summary>Monster portrait: relative web path only (authenticated download via API).</summary>
    string? MonsterRelativeClientPath(string? fileName);

    /// <summary>Monster portrait: absolute URL when requests are in a web context.</summary>
    string? MonsterAbsoluteUrl(string? requestBaseUrl, string? fileName);
}
