/*
 * Declares four internal, sealed attribute types, each limited to one use per target and not
 * inherited. One applies to classes or structs and holds five constructor-related options. The
 * other three carry no state and mark fields, methods or constructors by their presence alone.
 */
using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false, AllowMultiple = false)]
internal sealed class AutoConstructorAttribute : Attribute
{
    /// <summary>
    /// Every parameter is optional, so a bare [AutoConstructor] leaves Accessibility null and all
    /// four flags false.
    /// </summary>
    public AutoConstructorAttribute(
        string accessibility = null,
        bool addDefaultBaseAttribute = false,
        bool disableThisCall = false,
        bool addParameterless = false,
        bool matchBaseParameterOnName = false)
    {
        Accessibility = accessibility;
        AddDefaultBaseAttribute = addDefaultBaseAttribute;
        DisableThisCall = disableThisCall;
        AddParameterless = addParameterless;
        MatchBaseParameterOnName = matchBaseParameterOnName;
    }

    /// <summary>
    /// The values are get-only and fixed by the constructor arguments given at the attribute site.
    /// </summary>
    public string Accessibility { get; }
    public bool AddDefaultBaseAttribute { get; }
    public bool DisableThisCall { get; }
    public bool AddParameterless { get; }
    public bool MatchBaseParameterOnName { get; }
}


/// <summary>
/// Applies to fields only; it has no properties, so its presence is the only information it
/// carries.
/// </summary>
[AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
internal sealed class AutoConstructorIgnoreAttribute : Attribute
{
    public AutoConstructorIgnoreAttribute()
    {
    }
}

/// <summary>
/// Applies to methods only and, like the field marker, holds no data.
/// </summary>
[AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
internal sealed class AutoConstructorInitializerAttribute : Attribute
{
    public AutoConstructorInitializerAttribute()
    {
    }
}

/// <summary>
/// Applies to constructors only and holds no data.
/// </summary>
[AttributeUsage(AttributeTargets.Constructor, Inherited = false, AllowMultiple = false)]
internal sealed class AutoConstructorDefaultBaseAttribute : Attribute
{
    public AutoConstructorDefaultBaseAttribute()
    {
    }
}
