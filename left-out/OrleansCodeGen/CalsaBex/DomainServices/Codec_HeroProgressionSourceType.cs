/*
 * Serializes HeroProgressionSourceType values as plain 32-bit integers by delegating to Orleans'
 * Int32Codec. WriteField casts the enum to int and passes the enum's own Type alongside it, and
 * ReadValue reads an int and casts it back. No table of members is involved, so any int on the
 * wire becomes an enum value, including one with no named member.
 */
#pragma warning disable CS1591, CS0612, CS3021, CA1070, CA2011, CS8673, CS8669, SA1129, CA1812, CA1861, SA1312, CS0162, IDE0079, SA1208, SA1209, SA1611, CS8601, SA1202, CS1570, IDE0300, SA1127
namespace OrleansCodeGen.CalsaBex.DomainServices
{
    /// <summary>
    /// Codec for <see cref="global::CalsaBex.DomainServices.HeroProgressionSourceType"/>.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed class Codec_HeroProgressionSourceType : global::Orleans.Serialization.Codecs.IFieldCodec<global::CalsaBex.DomainServices.HeroProgressionSourceType>
    {
        /// <summary>
        /// Held per codec instance and passed to Int32Codec.WriteField as the value's type, because
        /// after the int cast the value alone would only describe itself as Int32.
        /// </summary>
        private readonly global::System.Type _codecFieldType = typeof(global::CalsaBex.DomainServices.HeroProgressionSourceType);

        /// <summary>
        /// Writes a field.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void WriteField<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, uint fieldIdDelta, global::System.Type expectedType, global::CalsaBex.DomainServices.HeroProgressionSourceType value) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // The cast keeps the numeric value unchanged, so a member whose value is 3 is written
            // as the int 3.
            global::Orleans.Serialization.Codecs.Int32Codec.WriteField(ref writer, fieldIdDelta, expectedType, (int)value, _codecFieldType);
        }

        /// <summary>
        /// Reads a value.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.DomainServices.HeroProgressionSourceType ReadValue<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::Orleans.Serialization.WireProtocol.Field field)
        {
            // The cast does no range check, so an int such as 99 is returned as is, even if no
            // member has that value.
            return (global::CalsaBex.DomainServices.HeroProgressionSourceType)global::Orleans.Serialization.Codecs.Int32Codec.ReadValue(ref reader, field);
        }
    }
}
#pragma warning restore CS1591, CS0612, CS3021, CA1070, CA2011, CS8673, CS8669, SA1129, CA1812, CA1861, SA1312, CS0162, IDE0079, SA1208, SA1209, SA1611, CS8601, SA1202, CS1570, IDE0300, SA1127
