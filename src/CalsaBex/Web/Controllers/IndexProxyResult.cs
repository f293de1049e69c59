namespace CalsaBex.Web.Controllers;

/// <summary>
/// A payload proxied from the template index.
/// </summary>
public sealed record IndexProxyResult<T>(T Payload);
