using System.Text;
using MessagePack;

using System.Text.Json;
using System.Text.Json.Serialization;

using Vogen;

namespace CalsaBex.Models;

[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
[global::System.CodeDom.Compiler.GeneratedCode("Vogen", "8.0.0.0")]
[global::System.Text.Json.Serialization.JsonConverter(typeof(HeroIdSystemTextJsonConverter))]
[global::Newtonsoft.Json.JsonConverter(typeof(HeroIdNewtonsoftJsonConverter))]
[global::System.ComponentModel.TypeConverter(typeof(HeroIdTypeConverter))]
[global::MessagePack.MessagePackFormatter(typeof(HeroIdMessagePackFormatter))]
[global::System.Diagnostics.DebuggerTypeProxy(typeof(HeroIdDebugView))]
[global::System.Diagnostics.DebuggerDisplay("Underlying type: global::System.Guid, Value = {" + nameof(_value) + "}")]
public readonly partial struct HeroId : IEquatable<HeroId>, IComparable<HeroId>, IComparable, IParsable<HeroId>, ISpanParsable<HeroId>, IUtf8SpanParsable<HeroId>, IFormattable, ISpanFormattable, IUtf8SpanFormattable {
    
    public static HeroId New() => From(System.Guid.NewGuid());
    public static HeroId New(System.Guid guid) => From(guid);
    public override global::System.String ToString() => Value.ToString();
    
    private static global::System.Guid NormalizeInput(global::System.Guid input) => input;
    
    private static Vogen.Validation Validate(global::System.Guid input) 
    {
        return input == System.Guid.Empty ? Vogen.Validation.Invalid("HeroId cannot be empty") : Vogen.Validation.Ok;
    }

    private readonly bool _isInitialized;
    private readonly global::System.Guid _value;

#if !CSHARPIER
/// <summary>
/// A string representation of the value.
/// </summary>
#endif
    public global::System.Guid Value
    {
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [global::System.Diagnostics.DebuggerStepThrough]
        get
        {
            EnsureInitialized();
            return _value;
        }

        [global::System.Diagnostics.DebuggerStepThrough]
        init
        {
            value = NormalizeInput(value);
            
            var validationResult = Validate(value);
            if (validationResult != Vogen.Validation.Ok) {
                global::CalsaBex.Models.HeroId.ThrowHelper.ThrowWhenValidationFails(validationResult);
            }
            _value = value;
        }
    }

    [global::System.Diagnostics.DebuggerStepThrough]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public HeroId() {
        _isInitialized = default;
        _value = default;
        
    }

    [global::System.Diagnostics.DebuggerStepThrough]
    private HeroId(global::System.Guid value) {
        _value = value;
        _isInitialized = true;
    }

#if !CSHARPIER
/// <summary>
/// Creates an instance of <see cref = "HeroId" />.
/// If validation fails, then a <see cref = "global::Vogen.ValueObjectValidationException" />
/// will be thrown.
/// </summary>
#endif
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static HeroId From(global::System.Guid value)
    {
        value = NormalizeInput(value);

        var validationResult = Validate(value);
        if (validationResult != Vogen.Validation.Ok) {
            global::CalsaBex.Models.HeroId.ThrowHelper.ThrowWhenValidationFails(validationResult);
        }
        return new HeroId(value);
    }

#if !CSHARPIER
/// <summary>
/// Attempts to create an instance of <see cref = "HeroId" /> passing out an error if validation fails.
/// </summary>
/// <exception cref="global::Vogen.ValueObjectValidationException">If being initialized with Null or Default and the type is
/// not configured for this behaviour.</exception>
#endif
    public static bool TryFrom([global::System.Diagnostics.CodeAnalysis.NotNullWhen(true)] global::System.Guid value, [global::System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out HeroId vo)
    {
        value = NormalizeInput(value);

        var validationResult = Validate(value);
        if (validationResult != Vogen.Validation.Ok) {
            vo = default;
            return false;
        }

        vo = new HeroId(value);
        return true;
    }

#if !CSHARPIER
/// <summary>
/// Attempts to create an instance of <see cref = "HeroId" />.
/// </summary>
/// <exception cref="global::Vogen.ValueObjectValidationException">If being initialized with Null or Default and the type is
/// not configured for this behaviour.</exception>
#endif
    public static global::Vogen.ValueObjectOrError<HeroId> TryFrom(global::System.Guid value)
    {
        value = NormalizeInput(value);

        var validationResult = Validate(value);
        return validationResult != Vogen.Validation.Ok
            ? new global::Vogen.ValueObjectOrError<HeroId>(validationResult)
            : new global::Vogen.ValueObjectOrError<HeroId>(new HeroId(value));
    }

#if !CSHARPIER
/// <summary>
/// Check if the instance is initialized.
/// </summary>
#endif
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public bool IsInitialized() => _isInitialized;

#pragma warning disable 1591
#if !CSHARPIER
/// <summary>
/// Creates an instance of <see cref = "HeroId" />.
/// If validation fails, then a <see cref = "global::Vogen.ValueObjectValidationException" />
/// will be thrown.
/// </summary>
#endif
    public static explicit operator HeroId(global::System.Guid value) => From(value);
#pragma warning restore 1591 

#if !CSHARPIER
/// <summary>
/// Returns the underlying type that is wrapped stored by the <see cref = "HeroId"/> value object.
/// </summary>
/// <param name = "value">The value object.</param>
#endif
    public static explicit operator global::System.Guid(HeroId value) => value.Value;
    

    private static global::CalsaBex.Models.HeroId __Deserialize(global::System.Guid value)
    {
        value = NormalizeInput(value);

        var validationResult = Validate(value);
        if (validationResult != Vogen.Validation.Ok) {
            global::CalsaBex.Models.HeroId.ThrowHelper.ThrowWhenValidationFails(validationResult);
        }
        return new HeroId(value);
    }

#if !CSHARPIER
/// <inheritdoc cref = "IEquatable{T}" />
#endif
    public bool Equals(global::CalsaBex.Models.HeroId other) {
        if (!IsInitialized() || !other.IsInitialized()) return false;
        
        return global::System.Collections.Generic.EqualityComparer<global::System.Guid>.Default.Equals(Value, other.Value);
    }

#if !CSHARPIER
/// <inheritdoc cref = "IEquatable{T}" />
#endif
    public bool Equals(HeroId other, global::System.Collections.Generic.IEqualityComparer<global::CalsaBex.Models.HeroId> comparer) => comparer.Equals(this, other);

    public override bool Equals(object? obj) => obj is HeroId other && Equals(other);

    public override int GetHashCode() => global::System.Collections.Generic.EqualityComparer<global::System.Guid>.Default.GetHashCode(Value);

    public static bool operator ==(global::CalsaBex.Models.HeroId left, global::CalsaBex.Models.HeroId right) => left.Equals(right);

    public static bool operator !=(global::CalsaBex.Models.HeroId left, global::CalsaBex.Models.HeroId right) => !(left == right);

#pragma warning disable 1591
#if !CSHARPIER

    /// <summary>Returns a value indicating whether the two are equal using the equality operator.</summary>
    /// <param name="left">The <see cref="global::System.Guid"/> to compare.</param>
    /// <param name="right">The <see cref = "HeroId" />value object to compare.</param>
#endif
    public static bool operator ==(global::CalsaBex.Models.HeroId left, global::System.Guid right) => left.Value.Equals(right);

#if !CSHARPIER
    /// <summary>Returns a value indicating whether the two are equal using the equality operator.</summary>
    /// <param name="left">The <see cref="global::System.Guid"/> to compare.</param>
    /// <param name="right">The <see cref = "HeroId" />value object to compare.</param>
#endif
    public static bool operator ==(global::System.Guid left, global::CalsaBex.Models.HeroId right) => right.Value.Equals(left);

#if !CSHARPIER
    /// <summary>Returns a value indicating whether the two do not not equal using the not-equals operator.</summary>
    /// <param name="left">The <see cref="global::System.Guid"/> to compare.</param>
    /// <param name="right">The <see cref = "HeroId" />value object to compare.</param>
#endif
    public static bool operator !=(global::System.Guid left, global::CalsaBex.Models.HeroId right) => !(left == right);

#if !CSHARPIER
    /// <summary>Returns a value indicating whether the two do not not equal using the not-equals operator.</summary>
    /// <param name="left">The <see cref="global::System.Guid"/> to compare.</param>
    /// <param name="right">The <see cref = "HeroId" />value object to compare.</param>
#endif
    public static bool operator !=(global::CalsaBex.Models.HeroId left, global::System.Guid right) => !(left == right);

#pragma warning restore 1591

#if !CSHARPIER
/// <inheritdoc cref = "IComparable{T}" />
#endif
    public int CompareTo(HeroId other) => Value.CompareTo(other.Value);

#if !CSHARPIER
/// <inheritdoc cref = "IComparable" />
#endif
    public int CompareTo(object? other)
    {
        if (other is null) return 1;
        
        if (other is global::CalsaBex.Models.HeroId otherAsVo) return CompareTo(otherAsVo);
        
        global::CalsaBex.Models.HeroId.ThrowHelper.ThrowArgumentException("Cannot compare to object as it is not of type HeroId", nameof(other));
            return default;
    }

    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private void EnsureInitialized()
    {
        if (!IsInitialized())
        {
            global::CalsaBex.Models.HeroId.ThrowHelper.ThrowWhenNotInitialized();
        }
    }

    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Value = ");
        builder.Append(Value.ToString());
        return true;
    }

    public static bool TryParse(System.ReadOnlySpan<byte> utf8Text, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out global::CalsaBex.Models.HeroId result) {

        if (global::System.Guid.TryParse(utf8Text, out var inner))
        {
            inner = NormalizeInput(inner);
            
            var validationResult = Validate(inner);
            if (validationResult != Vogen.Validation.Ok)
            {
                result = default(global::CalsaBex.Models.HeroId);
                return false;
            }
            
            result = new HeroId(inner);
            return true;
        }

        result = default(global::CalsaBex.Models.HeroId);
        return false;
    }

    public static bool TryParse(System.ReadOnlySpan<byte> utf8Text, System.IFormatProvider? provider, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out global::CalsaBex.Models.HeroId result) {

        if (global::System.Guid.TryParse(utf8Text, provider, out var inner))
        {
            inner = NormalizeInput(inner);
            
            var validationResult = Validate(inner);
            if (validationResult != Vogen.Validation.Ok)
            {
                result = default(global::CalsaBex.Models.HeroId);
                return false;
            }
            
            result = new HeroId(inner);
            return true;
        }

        result = default(global::CalsaBex.Models.HeroId);
        return false;
    }

    public static bool TryParse(System.ReadOnlySpan<char> input, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out global::CalsaBex.Models.HeroId result) {

        if (global::System.Guid.TryParse(input, out var inner))
        {
            inner = NormalizeInput(inner);
            
            var validationResult = Validate(inner);
            if (validationResult != Vogen.Validation.Ok)
            {
                result = default(global::CalsaBex.Models.HeroId);
                return false;
            }
            
            result = new HeroId(inner);
            return true;
        }

        result = default(global::CalsaBex.Models.HeroId);
        return false;
    }

    public static bool TryParse(System.ReadOnlySpan<char> s, System.IFormatProvider? provider, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out global::CalsaBex.Models.HeroId result) {

        if (global::System.Guid.TryParse(s, provider, out var inner))
        {
            inner = NormalizeInput(inner);
            
            var validationResult = Validate(inner);
            if (validationResult != Vogen.Validation.Ok)
            {
                result = default(global::CalsaBex.Models.HeroId);
                return false;
            }
            
            result = new HeroId(inner);
            return true;
        }

        result = default(global::CalsaBex.Models.HeroId);
        return false;
    }

    public static bool TryParse(string? input, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out global::CalsaBex.Models.HeroId result) {

        if (global::System.Guid.TryParse(input, out var inner))
        {
            inner = NormalizeInput(inner);
            
            var validationResult = Validate(inner);
            if (validationResult != Vogen.Validation.Ok)
            {
                result = default(global::CalsaBex.Models.HeroId);
                return false;
            }
            
            result = new HeroId(inner);
            return true;
        }

        result = default(global::CalsaBex.Models.HeroId);
        return false;
    }

    public static bool TryParse(string? s, System.IFormatProvider? provider, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out global::CalsaBex.Models.HeroId result) {

        if (global::System.Guid.TryParse(s, provider, out var inner))
        {
            inner = NormalizeInput(inner);
            
            var validationResult = Validate(inner);
            if (validationResult != Vogen.Validation.Ok)
            {
                result = default(global::CalsaBex.Models.HeroId);
                return false;
            }
            
            result = new HeroId(inner);
            return true;
        }

        result = default(global::CalsaBex.Models.HeroId);
        return false;
    }

    public static global::CalsaBex.Models.HeroId Parse(System.ReadOnlySpan<byte> utf8Text) { 
        System.Guid inner = global::System.Guid.Parse(utf8Text);
        return global::CalsaBex.Models.HeroId.From(inner);
    }

    public static global::CalsaBex.Models.HeroId Parse(System.ReadOnlySpan<byte> utf8Text, System.IFormatProvider? provider) { 
        System.Guid inner = global::System.Guid.Parse(utf8Text, provider);
        return global::CalsaBex.Models.HeroId.From(inner);
    }

    public static global::CalsaBex.Models.HeroId Parse(System.ReadOnlySpan<char> input) { 
        System.Guid inner = global::System.Guid.Parse(input);
        return global::CalsaBex.Models.HeroId.From(inner);
    }

    public static global::CalsaBex.Models.HeroId Parse(System.ReadOnlySpan<char> s, System.IFormatProvider? provider) { 
        System.Guid inner = global::System.Guid.Parse(s, provider);
        return global::CalsaBex.Models.HeroId.From(inner);
    }

    public static global::CalsaBex.Models.HeroId Parse(string? input) { 
        System.Guid inner = global::System.Guid.Parse(input!);
        return global::CalsaBex.Models.HeroId.From(inner);
    }

    public static global::CalsaBex.Models.HeroId Parse(string s, System.IFormatProvider? provider) { 
        System.Guid inner = global::System.Guid.Parse(s, provider);
        return global::CalsaBex.Models.HeroId.From(inner);
    }

    public class HeroIdSystemTextJsonConverter : System.Text.Json.Serialization.JsonConverter<global::CalsaBex.Models.HeroId>
    {
        public override global::CalsaBex.Models.HeroId Read(ref System.Text.Json.Utf8JsonReader reader, System.Type typeToConvert, System.Text.Json.JsonSerializerOptions options) {
            var inner = reader.GetGuid();
            return 
            DeserializeJson(inner);
        }

        public override void Write(System.Text.Json.Utf8JsonWriter writer, global::CalsaBex.Models.HeroId value, System.Text.Json.JsonSerializerOptions options) {
            writer.WriteStringValue(value.Value);
        }

        public override global::CalsaBex.Models.HeroId ReadAsPropertyName(ref System.Text.Json.Utf8JsonReader reader, System.Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
        {
            if (System.Guid.TryParse(reader.GetString()!, out var guid))
            {
                return DeserializeJson(guid);
            }
            throw new System.Text.Json.JsonException("Unable to parse the GUID for an instance of HeroId");
        }

        public override void WriteAsPropertyName(System.Text.Json.Utf8JsonWriter writer, global::CalsaBex.Models.HeroId value, System.Text.Json.JsonSerializerOptions options) {
            writer.WritePropertyName(value.Value.ToString());
        }

        [global::System.Diagnostics.CodeAnalysis.DoesNotReturn]
        private static void ThrowJsonExceptionWhenValidationFails(Vogen.Validation validation) =>
            throw new System.Text.Json.JsonException(null, global::CalsaBex.Models.HeroId.ThrowHelper.CreateValidationException(validation));

        private static global::CalsaBex.Models.HeroId DeserializeJson(global::System.Guid value)
        {
            value = NormalizeInput(value);

            var validationResult = Validate(value);
            if (validationResult != Vogen.Validation.Ok) {
                ThrowJsonExceptionWhenValidationFails(validationResult);
            }
            return new HeroId(value);
        }
    }

    private class HeroIdNewtonsoftJsonConverter : global::Newtonsoft.Json.JsonConverter
    {
        public override bool CanConvert(System.Type objectType)
        {
            return objectType == typeof(global::CalsaBex.Models.HeroId);
        }

        public override void WriteJson(global::Newtonsoft.Json.JsonWriter writer, object? value, global::Newtonsoft.Json.JsonSerializer serializer)
        {
            global::CalsaBex.Models.HeroId vo = (global::CalsaBex.Models.HeroId)value!;
            serializer.Serialize(writer, vo.Value);
        }

        public override object? ReadJson(global::Newtonsoft.Json.JsonReader reader, System.Type objectType, object? existingValue, global::Newtonsoft.Json.JsonSerializer serializer)
        {
            var guid = serializer.Deserialize<global::System.Guid?>(reader);
            return guid is null ? null : global::CalsaBex.Models.HeroId.__Deserialize(guid.Value);
        }
    }

    private class HeroIdTypeConverter : global::System.ComponentModel.TypeConverter
    {
        public override bool CanConvertFrom(global::System.ComponentModel.ITypeDescriptorContext? context, global::System.Type sourceType)
        {
            return  
                sourceType == typeof(global::System.Guid) ||
                sourceType == typeof(string)
                || base.CanConvertFrom(context, sourceType);
        }

        public override object? ConvertFrom(global::System.ComponentModel.ITypeDescriptorContext? context, global::System.Globalization.CultureInfo? culture, object value)
        {
            return value switch
            {
                global::System.Guid underlying => global::CalsaBex.Models.HeroId.__Deserialize(underlying),
                string asString when !string.IsNullOrEmpty(asString) && global::System.Guid.TryParse(asString, out var parsed) => global::CalsaBex.Models.HeroId.__Deserialize(parsed),
                _ => base.ConvertFrom(context, culture, value)
            };
        }

        public override bool CanConvertTo(global::System.ComponentModel.ITypeDescriptorContext? context, global::System.Type? sourceType)
        {
            return  
                sourceType == typeof(global::System.Guid) ||
                sourceType == typeof(string)
                || base.CanConvertTo(context, sourceType);
        }

        public override object? ConvertTo(global::System.ComponentModel.ITypeDescriptorContext? context, global::System.Globalization.CultureInfo? culture, object? value, global::System.Type destinationType)
        {
            if (value is global::CalsaBex.Models.HeroId asVo)
            {
                if (destinationType == typeof(global::System.Guid)) {
                    return asVo.Value;
                }
                if (destinationType == typeof(string)) {
                    return asVo.Value.ToString();
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

#if !CSHARPIER
    /// <summary>
    /// Informs EF Core how to convert between the HeroId value object and the underlying type when reading and writing to the database.
    /// </summary>
#endif
    public class EfCoreValueConverter : global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.ValueConverter<global::CalsaBex.Models.HeroId, global::System.Guid> 
    {
        public EfCoreValueConverter() : this(mappingHints: null) { }

        public EfCoreValueConverter(global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.ConverterMappingHints? mappingHints = default) : base(
            id => id.Value,
            value => __Deserialize(value),
            mappingHints) 
        {
        }
    }

#if !CSHARPIER
    /// <summary>
    /// Informs EF Core how to compare two instances of <see cref="HeroId"/>.
    /// </summary>
#endif
    public class EfCoreValueComparer : global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<global::CalsaBex.Models.HeroId>
    {
        public EfCoreValueComparer() : base(
            (left, right) => DoCompare(left, right),
            instance => instance.IsInitialized() ? instance.GetHashCode() : 0)
        {}

        private static bool DoCompare(HeroId left, HeroId right)
        {
            if (!left.IsInitialized() && !right.IsInitialized())
            {
                return true;
            }

            return left.IsInitialized() && right.IsInitialized() && left._value.Equals(right._value);
        }
    }

    internal sealed class HeroIdDebugView
    {
        readonly HeroId _t;

        HeroIdDebugView(HeroId t) => _t = t;

        public bool IsInitialized => _t.IsInitialized();
        public string UnderlyingType => "System.Guid";
        public string? Value => _t.IsInitialized() ? _t._value.ToString() : "[not initialized]";
        public string Conversions => "NewtonsoftJson, Default, EfCoreValueConverter, Orleans, MessagePack";
    }

    private static class ThrowHelper 
    {
        [global::System.Diagnostics.CodeAnalysis.DoesNotReturn]
        internal static void ThrowInvalidOperationException(string message) => throw new global::System.InvalidOperationException(message);

        [global::System.Diagnostics.CodeAnalysis.DoesNotReturn]
        internal static void ThrowArgumentException(string message, string arg) => throw new global::System.ArgumentException(message, arg);

        [global::System.Diagnostics.CodeAnalysis.DoesNotReturn]
        internal static void ThrowWhenCreatedWithNull() => throw CreateCannotBeNullException();

        [global::System.Diagnostics.CodeAnalysis.DoesNotReturn]
        internal static void ThrowWhenNotInitialized() => throw CreateValidationException("Use of uninitialized Value Object.");

        [global::System.Diagnostics.CodeAnalysis.DoesNotReturn]
        internal static void ThrowWhenNotInitialized(global::System.Diagnostics.StackTrace? stackTrace) => throw CreateValidationException("Use of uninitialized Value Object at: " + stackTrace);
                            
        [global::System.Diagnostics.CodeAnalysis.DoesNotReturn]
        internal static void ThrowWhenValidationFails(Vogen.Validation validation) => throw CreateValidationException(validation);

        internal static global::System.Exception CreateValidationException(string message) => new global::Vogen.ValueObjectValidationException(message);

        internal static global::System.Exception CreateCannotBeNullException() => new global::Vogen.ValueObjectValidationException("Cannot create a value object with null.");
        
        internal static global::System.Exception CreateValidationException(Vogen.Validation validation)
        {
            global::System.Exception exception = CreateValidationException(validation.ErrorMessage);

            var data = validation.Data;
            
            if (data != null)
            {
                foreach (var item in data)
                {
                    exception.Data[item.Key] = item.Value;
                }
            }
            
            return exception;
        }
    }
}

internal class HeroIdMessagePackFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::CalsaBex.Models.HeroId>
{
    public HeroId Deserialize(ref global::MessagePack.MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
    {
        object? deserialized = options.Resolver.GetFormatterWithVerify<global::System.Guid>().Deserialize(ref reader, options);
        return global::CalsaBex.Models.HeroId.From((global::System.Guid)deserialized);
    }

    public void Serialize(ref global::MessagePack.MessagePackWriter writer, global::CalsaBex.Models.HeroId value, global::MessagePack.MessagePackSerializerOptions options)
    {
        options.Resolver.GetFormatterWithVerify<global::System.Guid>().Serialize(ref writer, value.Value, options);
    }
}
