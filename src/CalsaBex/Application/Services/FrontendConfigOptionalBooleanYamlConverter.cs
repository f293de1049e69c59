using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using YamlDotNet.Serialization;

namespace CalsaBex.Application.Services;

/// <summary>
/// Reads optional booleans of the frontend config file: an empty or null scalar, or text that is
/// not a boolean, reads as null (unset) instead of failing the whole file.
/// </summary>
public sealed class FrontendConfigOptionalBooleanYamlConverter : IYamlTypeConverter
{
    public bool Accepts(Type type) => type == typeof(bool?);

    public object? ReadYaml(IParser parser, Type type, ObjectDeserializer rootDeserializer)
    {
        var scalar = parser.Consume<Scalar>();
        var text = scalar.Value?.Trim();
        if (string.IsNullOrEmpty(text) || text is "~" || string.Equals(text, "null", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        return bool.TryParse(text, out var value) ? value : null;
    }

    public void WriteYaml(IEmitter emitter, object? value, Type type, ObjectSerializer serializer)
    {
        var text = value is bool flag ? (flag ? "true" : "false") : "null";
        emitter.Emit(new Scalar(null, null, text, ScalarStyle.Plain, true, false));
    }
}
