using System.Diagnostics.CodeAnalysis;

namespace TallaTia.Libs.Git;

/// <summary>
/// Represents the result of an operation that does not need to return a payload.
/// </summary>
public sealed record GitResult
{
    /// <summary>
    /// Private so results come only from Ok or Fail; Success is derived from Failure being null, so
    /// a failed result always carries its failure and no state has both or neither.
    /// </summary>
    private GitResult()
    {
    }

    /// <summary>
    /// Gets a value indicating whether the operation succeeded.
    /// </summary>
    [MemberNotNullWhen(false, nameof(Failure))]
    public bool Success => Failure is null;

    /// <summary>
    /// Gets the failure payload when the operation did not succeed.
    /// </summary>
    public GitFailure? Failure { get; private init; }

    /// <summary>
    /// Creates a successful result.
    /// </summary>
    public static GitResult Ok() => new();

    /// <summary>
    /// Creates a failed result.
    /// </summary>
    /// <param name="failure">The failure that occurred.</param>
    public static GitResult Fail(GitFailure failure) =>
        new()
        {
            Failure = failure ?? throw new ArgumentNullException(nameof(failure))
        };
}

/// <summary>
/// Represents the result of an operation that may return a payload.
/// </summary>
/// <typeparam name="T">The returned value type.</typeparam>
public sealed record GitResult<T>
{
    /// <summary>
    /// Private so results come only from Ok or Fail. Success depends only on Failure, so Ok(null)
    /// still succeeds with a null Value; a failed result leaves Value at its default.
    /// </summary>
    private GitResult()
    {
    }

    /// <summary>
    /// Gets a value indicating whether the operation succeeded.
    /// </summary>
    [MemberNotNullWhen(false, nameof(Failure))]
    public bool Success => Failure is null;

    /// <summary>
    /// Gets the returned value when the operation succeeded.
    /// </summary>
    public T? Value { get; private init; }

    /// <summary>
    /// Gets the failure payload when the operation did not succeed.
    /// </summary>
    public GitFailure? Failure { get; private init; }

    /// <summary>
    /// Creates a successful result.
    /// </summary>
    /// <param name="value">The successful value.</param>
    public static GitResult<T> Ok(T? value) =>
        new()
        {
            Value = value
        };

    /// <summary>
    /// Creates a failed result.
    /// </summary>
    /// <param name="failure">The failure that occurred.</param>
    public static GitResult<T> Fail(GitFailure failure) =>
        new()
        {
            Failure = failure ?? throw new ArgumentNullException(nameof(failure))
        };
}
