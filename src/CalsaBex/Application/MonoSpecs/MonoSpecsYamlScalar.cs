using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using YamlDotNet.Serialization;

namespace CalsaBex.Application.MonoSpecs;

/// <summary>
/// A metadata value written as a YAML scalar in a fixed style, so numbers stay plain and strings
/// that YAML would read as another type are quoted.
/// </summary>
public sealed record MonoSpecsYamlScalar(string Value, ScalarStyle Style);

/// <summary>
/// Writes MonoSpecsYamlScalar values as scalars in their own style; reading yields the scalar
/// text with the style it was written in.
/// </summary>
public sealed class MonoSpecsYamlScalarConverter : IYamlTypeConverter
{
    public bool Accepts(Type type) => type == typeof(MonoSpecsYamlScalar);

    public object? ReadYaml(IParser parser, Type type, ObjectDeserializer rootDeserializer)
    {
        var scalar = parser.Consume<Scalar>();
        return new MonoSpecsYamlScalar(scalar.Value, scalar.Style);
    }

    public void WriteYaml(IEmitter emitter, object? value, Type type, ObjectSerializer serializer)
    {
        var scalar = (MonoSpecsYamlScalar)value!;
        emitter.Emit(new Scalar(null, null, scalar.Value, scalar.Style, true, true));
    }
}
