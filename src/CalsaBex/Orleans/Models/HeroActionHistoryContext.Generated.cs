namespace CalsaBex.Orleans.Models;

/// <summary>
/// Project-local projection of DomainServices.Session holding only the Title, Code and
/// ProposalName fields.
/// </summary>
internal readonly record struct HeroActionHistoryContext(
  string Title,
  string Code,
  string ProposalName)
{
  /// <summary>
  /// Project a live <see cref="CalsaBex.DomainServices.Session"/> into the context. Throws
  /// when the session is null.
  /// </summary>
  public static HeroActionHistoryContext FromSession(CalsaBex.DomainServices.Session session)
  {
    // Checked first so a null session raises ArgumentNullException instead of a
    // NullReferenceException on member access.
    ArgumentNullException.ThrowIfNull(session);
    // Code is stored in its string form, so every field of the context is a plain string whatever
    // type the session uses.
    return new HeroActionHistoryContext(session.Title, session.Code.ToString(), session.ProposalName);
  }
}
