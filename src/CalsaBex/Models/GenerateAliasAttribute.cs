namespace CalsaBex.Models;

/// <summary>
/// Marks a serializable model whose Orleans alias is derived from its type name rather than
/// written out in an [Alias] attribute.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
public sealed class GenerateAliasAttribute : Attribute
{
}
