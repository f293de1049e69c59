/*
 * Declares five attribute types that only carry settings and do nothing on their own. Each is
 * sealed, is not inherited and may appear once per target. The two that take arguments copy them
 * once in the constructor into get-only properties, so the values are fixed where the attribute is
 * used. The other three take no arguments and mark fields, methods and constructors.
 */
#nullable enable
// Attribute to mark a class/struct for auto-constructor generation.
[global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct, Inherited = false, AllowMultiple = false)]
internal sealed class AutoConstructorAttribute : global::System.Attribute
{
    /// <summary>
    /// Every parameter is optional, so a usage names only the settings it changes. Any setting left
    /// out keeps its default: accessibility stays null and each flag stays false.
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

// Ignore specific field from being considered as a constructor injection
[global::System.AttributeUsage(global::System.AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
internal sealed class AutoConstructorIgnoreAttribute : global::System.Attribute
{
    public AutoConstructorIgnoreAttribute() { }
}

// Configure injection for a specific field
[global::System.AttributeUsage(global::System.AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
internal sealed class AutoConstructorInjectAttribute : global::System.Attribute
{
    /// <summary>
    /// All three arguments may be left out, and then each property is null. InjectedType takes a
    /// Type, so a usage passes it with typeof.
    /// </summary>
    public AutoConstructorInjectAttribute(string? initializer = null, string? parameterName = null, global::System.Type? injectedType = null)
    {
        Initializer = initializer;
        ParameterName = parameterName;
        InjectedType = injectedType;
    }

    public string? Initializer { get; }
    public string? ParameterName { get; }
    public global::System.Type? InjectedType { get; }
}

// Specify a method as the initializer for the constructor
[global::System.AttributeUsage(global::System.AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
internal sealed class AutoConstructorInitializerAttribute : global::System.Attribute
{
    public AutoConstructorInitializerAttribute() { }
}

// Apply the attribute to constructor
[global::System.AttributeUsage(global::System.AttributeTargets.Constructor, Inherited = false, AllowMultiple = false)]
internal sealed class AutoConstructorDefaultBaseAttribute : global::System.Attribute
{
    public AutoConstructorDefaultBaseAttribute() { }
}
