namespace CalsaBex.Orleans
{
    /// <summary>
    /// How a provider rule compares a source string: whole-string equality, leading match, or
    /// leading match on the owner/repository path with any host in front of it left aside.
    /// </summary>
    public enum TrustedSkillProviderMatchRuleType
    {
        Exact,
        Prefix,
        OwnerPrefix
    }
}
