/*
 * Pairs an excerpt's text with a flag marking whether it was cut.
 */
namespace CalsaBex.Application.Services;

public sealed record SagaGoalExcerpt(string Text, bool Truncated);
