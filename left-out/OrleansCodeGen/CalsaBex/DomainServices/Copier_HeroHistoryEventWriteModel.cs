/*
 * Deep-copies HeroHistoryEventWriteModel instances for Orleans. DeepCopy first asks the
 * CopyContext whether this original was already copied in the current operation and returns that
 * copy if so. Otherwise it creates an empty instance through the injected activator, records it in
 * the context, and fills twelve backing fields through static setter delegates that are looked up
 * by field name once for the type. Because fields are written directly, property setters and
 * constructor logic of the model do not run during a copy. Values are read through the original's
 * public properties and then stored in the matching backing fields.
 */
#pragma warning disable CS1591, CS0612, CS3021, CA1070, CA2011, CS8673, CS8669, SA1129, CA1812, CA1861, SA1312, CS0162, IDE0079, SA1208, SA1209, SA1611, CS8601, SA1202, CS1570, IDE0300, SA1127
namespace OrleansCodeGen.CalsaBex.DomainServices
{
    /// <summary>
    /// Copier for <see cref="global::CalsaBex.DomainServices.HeroHistoryEventWriteModel"/>.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed class Copier_HeroHistoryEventWriteModel : global::Orleans.Serialization.Cloning.IDeepCopier<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel>
    {
        /// <summary>
        /// Supplies the blank instance that DeepCopy fills, so the model needs no constructor
        /// arguments for copying.
        /// </summary>
        private readonly global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel> _activator;
        /// <summary>
        /// Performs a deep copy of the provided instance.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::CalsaBex.DomainServices.HeroHistoryEventWriteModel DeepCopy(global::CalsaBex.DomainServices.HeroHistoryEventWriteModel original, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            // Returns the earlier copy when the same original object appears more than once within
            // one CopyContext, so shared references stay shared in the copied graph.
            if (context.TryGetCopy<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel>(original, out var result))
            {
                return result;
            }
            // The new instance comes from the activator rather than from a constructor call, so
            // every member starts at its default until the setters below run.
            result = _activator.Create();
            // Recording happens before any field is set, so a later lookup of this original in the
            // same context finds this instance even while it is still being filled.
            context.RecordCopy(original, result);
            // Strings are assigned by reference without cloning; a .NET string cannot be changed
            // in place, so the copy and the original can share it.
            setField0(result, (global::System.String)original.DedupeKey);
            // The enum is a value type, so the assignment copies the value itself.
            setField1(result, (global::CalsaBex.DomainServices.HeroHistoryEventType)original.EventType);
            // A nullable long carries its null state along, so a null ExperienceDelta stays null
            // in the copy and 250 stays 250.
            setField2(result, (global::System.Nullable<long>)original.ExperienceDelta);
            setField3(result, (global::System.String)original.HeroId);
            setField4(result, (global::System.Nullable<int>)original.LevelAfter);
            setField5(result, (global::System.Nullable<int>)original.LevelBefore);
            // DateTime is a struct, so its ticks and Kind are copied together with the value.
            setField6(result, (global::System.DateTime)original.OccurredAtUtc);
            setField7(result, (global::System.String)original.PayloadJson);
            setField8(result, (global::System.String)original.SourceCategory);
            setField9(result, (global::System.String)original.SourceId);
            setField10(result, (global::System.String)original.Status);
            setField11(result, (global::System.String)original.Summary);
            // All twelve fields have been written at this point; any member of the model not
            // listed above keeps whatever the activator gave it.
            return result;
        }

        /// <summary>
        /// The activator arrives through dependency injection and is passed through UnwrapService
        /// together with this copier before it is stored.
        /// </summary>
        public Copier_HeroHistoryEventWriteModel(global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel> _activator)
        {
            this._activator = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.UnwrapService<global::Orleans.Serialization.Activators.IActivator<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel>>(this, _activator);
        }
        /// <summary>
        /// Each setter is resolved once, when the type is initialized, and shared by every copier
        /// instance; the quoted name follows the C# naming for an auto-property's backing field, so
        /// renaming the DedupeKey property changes the field this lookup needs.
        /// </summary>
        static readonly global::System.Action<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel, global::System.String> setField0 = (global::System.Action<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel, global::System.String>)global::Orleans.Serialization.Utilities.FieldAccessor.GetReferenceSetter(typeof(global::CalsaBex.DomainServices.HeroHistoryEventWriteModel), "<DedupeKey>k__BackingField")!;
        /// <summary>
        /// The delegate's second type argument must match the field's declared type; here it is the
        /// HeroHistoryEventType enum.
        /// </summary>
        static readonly global::System.Action<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel, global::CalsaBex.DomainServices.HeroHistoryEventType> setField1 = (global::System.Action<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel, global::CalsaBex.DomainServices.HeroHistoryEventType>)global::Orleans.Serialization.Utilities.FieldAccessor.GetReferenceSetter(typeof(global::CalsaBex.DomainServices.HeroHistoryEventWriteModel), "<EventType>k__BackingField")!;
        /// <summary>
        /// Int64 values are passed as Nullable&lt;Int64&gt;, matching the ExperienceDelta property
        /// that DeepCopy reads.
        /// </summary>
        static readonly global::System.Action<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel, global::System.Nullable<global::System.Int64>> setField2 = (global::System.Action<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel, global::System.Nullable<global::System.Int64>>)global::Orleans.Serialization.Utilities.FieldAccessor.GetReferenceSetter(typeof(global::CalsaBex.DomainServices.HeroHistoryEventWriteModel), "<ExperienceDelta>k__BackingField")!;
        static readonly global::System.Action<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel, global::System.String> setField3 = (global::System.Action<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel, global::System.String>)global::Orleans.Serialization.Utilities.FieldAccessor.GetReferenceSetter(typeof(global::CalsaBex.DomainServices.HeroHistoryEventWriteModel), "<HeroId>k__BackingField")!;
        /// <summary>
        /// LevelAfter and LevelBefore use separate delegates even though their types match, because
        /// each one is bound to a single named field.
        /// </summary>
        static readonly global::System.Action<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel, global::System.Nullable<global::System.Int32>> setField4 = (global::System.Action<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel, global::System.Nullable<global::System.Int32>>)global::Orleans.Serialization.Utilities.FieldAccessor.GetReferenceSetter(typeof(global::CalsaBex.DomainServices.HeroHistoryEventWriteModel), "<LevelAfter>k__BackingField")!;
        static readonly global::System.Action<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel, global::System.Nullable<global::System.Int32>> setField5 = (global::System.Action<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel, global::System.Nullable<global::System.Int32>>)global::Orleans.Serialization.Utilities.FieldAccessor.GetReferenceSetter(typeof(global::CalsaBex.DomainServices.HeroHistoryEventWriteModel), "<LevelBefore>k__BackingField")!;
        /// <summary>
        /// OccurredAtUtc is the only non-nullable struct field besides the enum, so a copy always
        /// has a DateTime, at worst DateTime.MinValue taken from the original.
        /// </summary>
        static readonly global::System.Action<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel, global::System.DateTime> setField6 = (global::System.Action<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel, global::System.DateTime>)global::Orleans.Serialization.Utilities.FieldAccessor.GetReferenceSetter(typeof(global::CalsaBex.DomainServices.HeroHistoryEventWriteModel), "<OccurredAtUtc>k__BackingField")!;
        static readonly global::System.Action<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel, global::System.String> setField7 = (global::System.Action<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel, global::System.String>)global::Orleans.Serialization.Utilities.FieldAccessor.GetReferenceSetter(typeof(global::CalsaBex.DomainServices.HeroHistoryEventWriteModel), "<PayloadJson>k__BackingField")!;
        static readonly global::System.Action<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel, global::System.String> setField8 = (global::System.Action<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel, global::System.String>)global::Orleans.Serialization.Utilities.FieldAccessor.GetReferenceSetter(typeof(global::CalsaBex.DomainServices.HeroHistoryEventWriteModel), "<SourceCategory>k__BackingField")!;
        static readonly global::System.Action<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel, global::System.String> setField9 = (global::System.Action<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel, global::System.String>)global::Orleans.Serialization.Utilities.FieldAccessor.GetReferenceSetter(typeof(global::CalsaBex.DomainServices.HeroHistoryEventWriteModel), "<SourceId>k__BackingField")!;
        static readonly global::System.Action<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel, global::System.String> setField10 = (global::System.Action<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel, global::System.String>)global::Orleans.Serialization.Utilities.FieldAccessor.GetReferenceSetter(typeof(global::CalsaBex.DomainServices.HeroHistoryEventWriteModel), "<Status>k__BackingField")!;
        /// <summary>
        /// This setter writes Summary, which DeepCopy sets last; the order of setter calls has no
        /// effect, because each one writes a different field.
        /// </summary>
        static readonly global::System.Action<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel, global::System.String> setField11 = (global::System.Action<global::CalsaBex.DomainServices.HeroHistoryEventWriteModel, global::System.String>)global::Orleans.Serialization.Utilities.FieldAccessor.GetReferenceSetter(typeof(global::CalsaBex.DomainServices.HeroHistoryEventWriteModel), "<Summary>k__BackingField")!;
    }
}
#pragma warning restore CS1591, CS0612, CS3021, CA1070, CA2011, CS8673, CS8669, SA1129, CA1812, CA1861, SA1312, CS0162, IDE0079, SA1208, SA1209, SA1611, CS8601, SA1202, CS1570, IDE0300, SA1127
