namespace CalsaBex.Orleans
{
    /// <summary>
    /// How a provider rule compares a source string: whole-string equality or leading match.
    /// </summary>
    public enum TrustedSkillProviderMatchRuleType
    {
        Exact,
        Prefix
    }
}
