#nullable enable

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.ClaudeHelper.AcpImp;

/// <summary>
/// Converts enums to and from strings while honoring <see cref="JsonStringEnumMemberNameAttribute"/> values,
/// even on older .NET runtimes where that attribute is ignored by the built-in converter.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public sealed class CustomizableJsonStringEnumConverter<TEnum> : JsonStringEnumConverter<TEnum>
    where TEnum : struct, Enum
{
    public CustomizableJsonStringEnumConverter()
        : base(ResolveNamingPolicy(), allowIntegerValues: true)
    {
    }

    private static JsonNamingPolicy? ResolveNamingPolicy()
    {
        // Maps each enum member name to the name set in JsonStringEnumMemberNameAttribute; members
        // without the attribute are left out and keep their own name.
        var map = typeof(TEnum)
            .GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(f => (f.Name, Override: f.GetCustomAttribute<JsonStringEnumMemberNameAttribute>()?.Name))
            .Where(pair => pair.Override is not null)
            .ToDictionary(pair => pair.Name, pair => pair.Override!);

        // With no overrides, passing no naming policy keeps the base converter's default naming.
        return map.Count > 0 ? new EnumMemberNamingPolicy(map) : null;
    }

    private sealed class EnumMemberNamingPolicy : JsonNamingPolicy
    {
        private readonly Dictionary<string, string> map;

        public EnumMemberNamingPolicy(Dictionary<string, string> map)
        {
            this.map = map;
        }

        public override string ConvertName(string name)
        {
            // Names not in the map pass through unchanged, so only attributed members change.
            return map.TryGetValue(name, out var mapped) ? mapped : name;
        }
    }
}

/// <summary>
/// Converts enums to and from strings while honoring <see cref="JsonStringEnumMemberNameAttribute"/> values,
/// even on older .NET runtimes where that attribute is ignored by the built-in converter.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public sealed class CustomizableJsonStringEnumConverter : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert)
    {
        return typeToConvert.IsEnum;
    }

    public override JsonConverter? CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    {
        // Builds the closed generic converter for the requested enum type through reflection,
        // because the enum type is known only at run time.
        var factory = (JsonConverterFactory)(Activator.CreateInstance(typeof(CustomizableJsonStringEnumConverter<>).MakeGenericType(typeToConvert))
            ?? throw new InvalidOperationException($"Unable to create a JSON enum converter for {typeToConvert}."));

        // The generic type is itself a converter factory, so the actual converter comes from its
        // CreateConverter.
        return factory.CreateConverter(typeToConvert, options);
    }
}
