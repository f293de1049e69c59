/*
 * Declares five attribute types for classes, structs, fields, methods and constructors, each
 * limited to one use per target and not inherited. Three take no arguments and act only as
 * markers. The other two copy their optional constructor arguments unchanged into get-only
 * properties. Nothing here reads these attributes.
 */
using System;

#pragma warning disable IDE1006

#nullable enable

/// <summary>
/// Limited to one per class or struct and not inherited, so a derived type carries none unless it
/// declares its own.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false, AllowMultiple = false)]
internal sealed class AutoConstructorAttribute : Attribute
{
    /// <summary>
    /// Every argument is optional, so an omitted one leaves Accessibility null and each flag false.
    /// </summary>
    public AutoConstructorAttribute(
        string? accessibility = null,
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

    public string? Accessibility { get; }

    public bool AddDefaultBaseAttribute { get; }

    public bool DisableThisCall { get; }

    public bool AddParameterless { get; }

    public bool MatchBaseParameterOnName { get; }
}

[AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
internal sealed class AutoConstructorIgnoreAttribute : Attribute
{
    public AutoConstructorIgnoreAttribute()
    {
    }
}

[AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
internal sealed class AutoConstructorInjectAttribute : Attribute
{
    /// <summary>
    /// Each argument defaults to null, so any subset of the three can be supplied by name.
    /// </summary>
    public AutoConstructorInjectAttribute(string? initializer = null, string? parameterName = null, Type? injectedType = null)
    {
        Initializer = initializer;
        ParameterName = parameterName;
        InjectedType = injectedType;
    }

    public string? Initializer { get; }

    public string? ParameterName { get; }

    public Type? InjectedType { get; }
}

[AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
internal sealed class AutoConstructorInitializerAttribute : Attribute
{
    public AutoConstructorInitializerAttribute()
    {
    }
}

[AttributeUsage(AttributeTargets.Constructor, Inherited = false, AllowMultiple = false)]
internal sealed class AutoConstructorDefaultBaseAttribute : Attribute
{
    public AutoConstructorDefaultBaseAttribute()
    {
    }
}
