#pragma warning disable 162
#pragma warning disable 219
#pragma warning disable 419
#pragma warning disable 1591
#pragma warning disable 8073
#pragma warning disable 8603
#pragma warning disable 8604
#pragma warning disable 8618
#pragma warning disable 8625
namespace OrleansCodeGen.CalsaBex.Orleans
{
    using global::Orleans;

    /// <summary>
    /// Request for the parameterless GetUiMasterSceneSettingsAsync, producing a
    /// UiMasterSceneSettingsDto. The two CompoundTypeAlias attributes register it under the method
    /// name and under the id string in the second attribute, both keyed by GrainReference and the
    /// grain interface, so the type can be resolved by either alias. With no arguments it overrides
    /// no argument accessors and keeps only the target.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::Orleans.CompoundTypeAliasAttribute(new object[]{"inv", typeof(global::Orleans.Runtime.GrainReference), typeof(global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain), "GetUiMasterSceneSettingsAsync"})]
    [global::Orleans.CompoundTypeAliasAttribute(new object[]{"inv", typeof(global::Orleans.Runtime.GrainReference), typeof(global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain), "D552BFFD"})]
    public sealed class Invokable_IHeroDungeonConfigurationGrain_GrainReference_D552BFFD : global::Orleans.Runtime.TaskRequest<global::CalsaBex.Application.Contracts.Dto.UiMasterSceneSettingsDto>
    {
        // Resolved once when the type initializes, from the interface type and method name, and
        // then returned by GetMethod on every call without another reflection lookup.
        private static readonly global::System.Reflection.MethodInfo MethodBackingField = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper
            .GetMethodInfoOrDefault(typeof(global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain), "GetUiMasterSceneSettingsAsync", null, null); 
        
        // Grain instance the call runs against. It is null until SetTarget assigns it and is set
        // back to null by Dispose, so InvokeInner must only run in between or it throws a
        // NullReferenceException.
        private global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain _target;
        
        /// <inheritdoc/>
        public override string GetMethodName() => "GetUiMasterSceneSettingsAsync";

        /// <inheritdoc/>
        public override string GetInterfaceName() => "CalsaBex.Orleans.IHeroDungeonConfigurationGrain";

        /// <inheritdoc/>
        public override string GetActivityName() => "IHeroDungeonConfigurationGrain/GetUiMasterSceneSettingsAsync";

        /// <inheritdoc/>
        public override global::System.Type GetInterfaceType() => typeof(global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain);

        /// <inheritdoc/>
        public override global::System.Reflection.MethodInfo GetMethod() => MethodBackingField;

        /// <inheritdoc/>
        public override void SetTarget(global::Orleans.Serialization.Invocation.ITargetHolder holder) => this._target = (global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain)holder.GetTarget();

        /// <inheritdoc/>
        public override object GetTarget() => _target;

        /// <inheritdoc/>
        public override void Dispose() {
            // Clearing the reference keeps a disposed request from holding the grain instance
            // alive.
            this._target = null;
        }

        /// <inheritdoc/>
        protected override global::System.Threading.Tasks.Task<global::CalsaBex.Application.Contracts.Dto.UiMasterSceneSettingsDto> InvokeInner() => _target.GetUiMasterSceneSettingsAsync();
        
    }

    /// <summary>
    /// Request for SaveUiMasterSceneSettingsAsync, carrying two strings, a string list and a
    /// nullable int, and producing the saved UiMasterSceneSettingsDto. It is registered under the
    /// method name and under the id string in its second alias attribute.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::Orleans.CompoundTypeAliasAttribute(new object[]{"inv", typeof(global::Orleans.Runtime.GrainReference), typeof(global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain), "SaveUiMasterSceneSettingsAsync"})]
    [global::Orleans.CompoundTypeAliasAttribute(new object[]{"inv", typeof(global::Orleans.Runtime.GrainReference), typeof(global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain), "CEBB82D9"})]
    public sealed class Invokable_IHeroDungeonConfigurationGrain_GrainReference_CEBB82D9 : global::Orleans.Runtime.TaskRequest<global::CalsaBex.Application.Contracts.Dto.UiMasterSceneSettingsDto>
    {
        // The parameter-type array (string, string, List<string>, int?) pins the lookup to the
        // overload with that exact signature, in the same order as arg0 to arg3.
        private static readonly global::System.Reflection.MethodInfo MethodBackingField = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper
            .GetMethodInfoOrDefault(typeof(global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain), "SaveUiMasterSceneSettingsAsync", null, new global::System.Type[]{typeof(string), typeof(string), typeof(global::System.Collections.Generic.List<string>), typeof(int?)}); 
        
        private global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain _target;

        // Arguments are public fields in call order, from index 0 for arg0 to index 3 for arg3.
        // The proxy fills them directly, and GetArgument and SetArgument use the same indices.
        public string arg0;

        public string arg1;

        // When the request comes from the proxy, this holds the proxy's deep copy rather than the
        // caller's list.
        public global::System.Collections.Generic.List<string> arg2;

        // Nullable, so the caller can pass no value; a null stays null through SetArgument's cast.
        public int? arg3;

        /// <inheritdoc/>
        public override int GetArgumentCount() => 4;

        /// <inheritdoc/>
        public override string GetMethodName() => "SaveUiMasterSceneSettingsAsync";

        /// <inheritdoc/>
        public override string GetInterfaceName() => "CalsaBex.Orleans.IHeroDungeonConfigurationGrain";

        /// <inheritdoc/>
        public override string GetActivityName() => "IHeroDungeonConfigurationGrain/SaveUiMasterSceneSettingsAsync";

        /// <inheritdoc/>
        public override global::System.Type GetInterfaceType() => typeof(global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain);

        /// <inheritdoc/>
        public override global::System.Reflection.MethodInfo GetMethod() => MethodBackingField;

        /// <inheritdoc/>
        public override void SetTarget(global::Orleans.Serialization.Invocation.ITargetHolder holder) => this._target = (global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain)holder.GetTarget();

        /// <inheritdoc/>
        public override object GetTarget() => _target;

        /// <inheritdoc/>
        public override void Dispose() {
            // Every argument is reset along with the target, so no caller data stays referenced by
            // the request after disposal.
            this.arg0 = default;
            this.arg1 = default;
            this.arg2 = default;
            this.arg3 = default;
            this._target = null;
        }
        
        /// <inheritdoc/>
        public override object GetArgument(int index)
        {
            // The index selects the field in declaration order; for example, GetArgument(2)
            // returns arg2, the string list.
            switch (index)
            {
                case 0:
                    return arg0;
                case 1:
                    return arg1;
                case 2:
                    return arg2;
                case 3:
                    return arg3;
                default:
                    // Indexes outside 0 to 3, such as -1 or 4, read no field; they go to the
                    // out-of-range helper together with 3, the highest valid index.
                    return global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.InvokableThrowArgumentOutOfRange(index, 3);
            }
        }

        /// <inheritdoc/>
        public override void SetArgument(int index, object value)
        {
            // Each case casts the boxed value to the field's declared type. A value of the wrong
            // type fails with InvalidCastException before the field changes, while null is
            // accepted for all four fields.
            switch (index)
            {
                case 0:
                    arg0 = (string)value;
                    break;
                case 1:
                    arg1 = (string)value;
                    break;
                case 2:
                    // The list is stored as given; SetArgument makes no copy.
                    arg2 = (global::System.Collections.Generic.List<string>)value;
                    break;
                case 3:
                    // Unboxing to int? accepts null or a boxed int, but a boxed long would throw
                    // InvalidCastException.
                    arg3 = (int?)value;
                    break;
                default:
                    // An out-of-range index leaves all fields unchanged and is handed to the
                    // helper with 3 as the highest valid index.
                    global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.InvokableThrowArgumentOutOfRange(index, 3);
                    break;
            }
        }

        /// <inheritdoc/>
        protected override global::System.Threading.Tasks.Task<global::CalsaBex.Application.Contracts.Dto.UiMasterSceneSettingsDto> InvokeInner() => _target.SaveUiMasterSceneSettingsAsync(arg0, arg1, arg2, arg3);
        
    }

    /// <summary>
    /// Request for the parameterless GetSystemDefaultHeroAsync, producing a HeroDungeonMemberDto.
    /// Like the other parameterless request, it stores only the target.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::Orleans.CompoundTypeAliasAttribute(new object[]{"inv", typeof(global::Orleans.Runtime.GrainReference), typeof(global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain), "GetSystemDefaultHeroAsync"})]
    [global::Orleans.CompoundTypeAliasAttribute(new object[]{"inv", typeof(global::Orleans.Runtime.GrainReference), typeof(global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain), "2A80710E"})]
    public sealed class Invokable_IHeroDungeonConfigurationGrain_GrainReference_2A80710E : global::Orleans.Runtime.TaskRequest<global::CalsaBex.Application.Contracts.Dto.HeroDungeonMemberDto>
    {
        // Cached once per type from the interface and method name, with no parameter types
        // supplied.
        private static readonly global::System.Reflection.MethodInfo MethodBackingField = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper
            .GetMethodInfoOrDefault(typeof(global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain), "GetSystemDefaultHeroAsync", null, null); 
        
        // Null outside the window from SetTarget to Dispose, as in the other requests.
        private global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain _target;
        
        /// <inheritdoc/>
        public override string GetMethodName() => "GetSystemDefaultHeroAsync";

        /// <inheritdoc/>
        public override string GetInterfaceName() => "CalsaBex.Orleans.IHeroDungeonConfigurationGrain";

        /// <inheritdoc/>
        public override string GetActivityName() => "IHeroDungeonConfigurationGrain/GetSystemDefaultHeroAsync";

        /// <inheritdoc/>
        public override global::System.Type GetInterfaceType() => typeof(global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain);

        /// <inheritdoc/>
        public override global::System.Reflection.MethodInfo GetMethod() => MethodBackingField;

        /// <inheritdoc/>
        public override void SetTarget(global::Orleans.Serialization.Invocation.ITargetHolder holder) => this._target = (global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain)holder.GetTarget();

        /// <inheritdoc/>
        public override object GetTarget() => _target;

        /// <inheritdoc/>
        public override void Dispose() {
            // Only the target needs clearing, because the request carries no arguments.
            this._target = null;
        }

        /// <inheritdoc/>
        protected override global::System.Threading.Tasks.Task<global::CalsaBex.Application.Contracts.Dto.HeroDungeonMemberDto> InvokeInner() => _target.GetSystemDefaultHeroAsync();
        
    }

    /// <summary>
    /// Request for SetSystemDefaultHeroAsync, taking a string and a list of HeroDungeonMemberDto.
    /// It derives from the non-generic TaskRequest because the interface method returns a plain
    /// Task with no result value.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::Orleans.CompoundTypeAliasAttribute(new object[]{"inv", typeof(global::Orleans.Runtime.GrainReference), typeof(global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain), "SetSystemDefaultHeroAsync"})]
    [global::Orleans.CompoundTypeAliasAttribute(new object[]{"inv", typeof(global::Orleans.Runtime.GrainReference), typeof(global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain), "F414EA0F"})]
    public sealed class Invokable_IHeroDungeonConfigurationGrain_GrainReference_F414EA0F : global::Orleans.Runtime.TaskRequest
    {
        // The (string, List<HeroDungeonMemberDto>) signature chooses the overload, matching arg0
        // and arg1.
        private static readonly global::System.Reflection.MethodInfo MethodBackingField = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper
            .GetMethodInfoOrDefault(typeof(global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain), "SetSystemDefaultHeroAsync", null, new global::System.Type[]{typeof(string), typeof(global::System.Collections.Generic.List<global::CalsaBex.Application.Contracts.Dto.HeroDungeonMemberDto>)}); 
        
        private global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain _target;

        // The string is stored by reference; strings are immutable, so no copy is needed.
        public string arg0;

        // When built by the proxy, this is a deep copy made through the shared member-list copier.
        public global::System.Collections.Generic.List<global::CalsaBex.Application.Contracts.Dto.HeroDungeonMemberDto> arg1;

        /// <inheritdoc/>
        public override int GetArgumentCount() => 2;

        /// <inheritdoc/>
        public override string GetMethodName() => "SetSystemDefaultHeroAsync";

        /// <inheritdoc/>
        public override string GetInterfaceName() => "CalsaBex.Orleans.IHeroDungeonConfigurationGrain";

        /// <inheritdoc/>
        public override string GetActivityName() => "IHeroDungeonConfigurationGrain/SetSystemDefaultHeroAsync";

        /// <inheritdoc/>
        public override global::System.Type GetInterfaceType() => typeof(global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain);

        /// <inheritdoc/>
        public override global::System.Reflection.MethodInfo GetMethod() => MethodBackingField;

        /// <inheritdoc/>
        public override void SetTarget(global::Orleans.Serialization.Invocation.ITargetHolder holder) => this._target = (global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain)holder.GetTarget();

        /// <inheritdoc/>
        public override object GetTarget() => _target;

        /// <inheritdoc/>
        public override void Dispose() {
            // Resets both arguments and the target.
            this.arg0 = default;
            this.arg1 = default;
            this._target = null;
        }
        
        /// <inheritdoc/>
        public override object GetArgument(int index)
        {
            // Two indices are valid: 0 for the string and 1 for the member list.
            switch (index)
            {
                case 0:
                    return arg0;
                case 1:
                    return arg1;
                default:
                    // For example, index 2 is past the highest valid index 1 and goes to the
                    // out-of-range helper.
                    return global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.InvokableThrowArgumentOutOfRange(index, 1);
            }
        }

        /// <inheritdoc/>
        public override void SetArgument(int index, object value)
        {
            // A value that is not a List<HeroDungeonMemberDto>, such as an array of members, fails
            // the cast at index 1.
            switch (index)
            {
                case 0:
                    arg0 = (string)value;
                    break;
                case 1:
                    arg1 = (global::System.Collections.Generic.List<global::CalsaBex.Application.Contracts.Dto.HeroDungeonMemberDto>)value;
                    break;
                default:
                    // Same bounds rule as GetArgument, with 1 as the highest valid index.
                    global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.InvokableThrowArgumentOutOfRange(index, 1);
                    break;
            }
        }

        /// <inheritdoc/>
        protected override global::System.Threading.Tasks.Task InvokeInner() => _target.SetSystemDefaultHeroAsync(arg0, arg1);
        
    }

    /// <summary>
    /// Request for RefreshHeroSummaryAsync, taking one HeroDungeonMemberDto and producing an int
    /// result from the grain.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::Orleans.CompoundTypeAliasAttribute(new object[]{"inv", typeof(global::Orleans.Runtime.GrainReference), typeof(global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain), "RefreshHeroSummaryAsync"})]
    [global::Orleans.CompoundTypeAliasAttribute(new object[]{"inv", typeof(global::Orleans.Runtime.GrainReference), typeof(global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain), "03922E00"})]
    public sealed class Invokable_IHeroDungeonConfigurationGrain_GrainReference_03922E00 : global::Orleans.Runtime.TaskRequest<int>
    {
        // The single-parameter signature with HeroDungeonMemberDto selects the method.
        private static readonly global::System.Reflection.MethodInfo MethodBackingField = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper
            .GetMethodInfoOrDefault(typeof(global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain), "RefreshHeroSummaryAsync", null, new global::System.Type[]{typeof(global::CalsaBex.Application.Contracts.Dto.HeroDungeonMemberDto)}); 
        
        private global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain _target;

        // The sole argument, at index 0; the proxy stores a deep copy made by the single-member
        // copier.
        public global::CalsaBex.Application.Contracts.Dto.HeroDungeonMemberDto arg0;

        /// <inheritdoc/>
        public override int GetArgumentCount() => 1;

        /// <inheritdoc/>
        public override string GetMethodName() => "RefreshHeroSummaryAsync";

        /// <inheritdoc/>
        public override string GetInterfaceName() => "CalsaBex.Orleans.IHeroDungeonConfigurationGrain";

        /// <inheritdoc/>
        public override string GetActivityName() => "IHeroDungeonConfigurationGrain/RefreshHeroSummaryAsync";

        /// <inheritdoc/>
        public override global::System.Type GetInterfaceType() => typeof(global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain);

        /// <inheritdoc/>
        public override global::System.Reflection.MethodInfo GetMethod() => MethodBackingField;

        /// <inheritdoc/>
        public override void SetTarget(global::Orleans.Serialization.Invocation.ITargetHolder holder) => this._target = (global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain)holder.GetTarget();

        /// <inheritdoc/>
        public override object GetTarget() => _target;

        /// <inheritdoc/>
        public override void Dispose() {
            // Clears the member object and the target.
            this.arg0 = default;
            this._target = null;
        }
        
        /// <inheritdoc/>
        public override object GetArgument(int index)
        {
            switch (index)
            {
                case 0:
                    return arg0;
                default:
                    // Only index 0 is valid, so the helper receives 0 as the highest index and
                    // index 1 already fails.
                    return global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.InvokableThrowArgumentOutOfRange(index, 0);
            }
        }

        /// <inheritdoc/>
        public override void SetArgument(int index, object value)
        {
            switch (index)
            {
                case 0:
                    // Cast to the DTO type; null is accepted and forwarded to the grain as null.
                    arg0 = (global::CalsaBex.Application.Contracts.Dto.HeroDungeonMemberDto)value;
                    break;
                default:
                    // Every index other than 0 goes to the same helper.
                    global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.InvokableThrowArgumentOutOfRange(index, 0);
                    break;
            }
        }

        /// <inheritdoc/>
        protected override global::System.Threading.Tasks.Task<int> InvokeInner() => _target.RefreshHeroSummaryAsync(arg0);
        
    }

    /// <summary>
    /// Request for RemoveHeroAsync, taking a string and producing an int result.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::Orleans.CompoundTypeAliasAttribute(new object[]{"inv", typeof(global::Orleans.Runtime.GrainReference), typeof(global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain), "RemoveHeroAsync"})]
    [global::Orleans.CompoundTypeAliasAttribute(new object[]{"inv", typeof(global::Orleans.Runtime.GrainReference), typeof(global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain), "12FAB87E"})]
    public sealed class Invokable_IHeroDungeonConfigurationGrain_GrainReference_12FAB87E : global::Orleans.Runtime.TaskRequest<int>
    {
        // The one-string signature selects the method.
        private static readonly global::System.Reflection.MethodInfo MethodBackingField = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper
            .GetMethodInfoOrDefault(typeof(global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain), "RemoveHeroAsync", null, new global::System.Type[]{typeof(string)}); 
        
        private global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain _target;

        // Stored by reference with no copy, as with every string argument in this file.
        public string arg0;

        /// <inheritdoc/>
        public override int GetArgumentCount() => 1;

        /// <inheritdoc/>
        public override string GetMethodName() => "RemoveHeroAsync";

        /// <inheritdoc/>
        public override string GetInterfaceName() => "CalsaBex.Orleans.IHeroDungeonConfigurationGrain";

        /// <inheritdoc/>
        public override string GetActivityName() => "IHeroDungeonConfigurationGrain/RemoveHeroAsync";

        /// <inheritdoc/>
        public override global::System.Type GetInterfaceType() => typeof(global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain);

        /// <inheritdoc/>
        public override global::System.Reflection.MethodInfo GetMethod() => MethodBackingField;

        /// <inheritdoc/>
        public override void SetTarget(global::Orleans.Serialization.Invocation.ITargetHolder holder) => this._target = (global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain)holder.GetTarget();

        /// <inheritdoc/>
        public override object GetTarget() => _target;

        /// <inheritdoc/>
        public override void Dispose() {
            // Clears the string and the target.
            this.arg0 = default;
            this._target = null;
        }
        
        /// <inheritdoc/>
        public override object GetArgument(int index)
        {
            switch (index)
            {
                case 0:
                    return arg0;
                default:
                    // Only index 0 is valid; any other index goes to the helper.
                    return global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.InvokableThrowArgumentOutOfRange(index, 0);
            }
        }

        /// <inheritdoc/>
        public override void SetArgument(int index, object value)
        {
            switch (index)
            {
                case 0:
                    // A value that is not a string fails the cast here.
                    arg0 = (string)value;
                    break;
                default:
                    // Any other index goes to the out-of-range helper, with 0 as the highest valid
                    // index.
                    global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.InvokableThrowArgumentOutOfRange(index, 0);
                    break;
            }
        }

        /// <inheritdoc/>
        protected override global::System.Threading.Tasks.Task<int> InvokeInner() => _target.RemoveHeroAsync(arg0);
        
    }

    /// <summary>
    /// Caller-side implementation of the grain interface on top of GrainReference. Every interface
    /// method is implemented explicitly: it creates a fresh request object, fills its argument
    /// fields, and returns the runtime's InvokeAsync result converted to a Task. Copiers are
    /// resolved once in the constructor and reused for every call through this reference.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class Proxy_CalsaBex_Orleans_IHeroDungeonConfigurationGrain : global::Orleans.Runtime.GrainReference, global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain
    {
        /// <summary>
        /// Copier for the catalog-item list argument of EnsureCatalogAsync.
        /// </summary>
        private readonly global::Orleans.Serialization.Codecs.ListCopier<global::CalsaBex.Application.Contracts.Dto.HeroDungeonCatalogItemDto> _copier0;
        /// <summary>
        /// Copier for the single catalog item passed to SaveDungeonRosterAsync.
        /// </summary>
        private readonly global::OrleansCodeGen.CalsaBex.Application.Contracts.Dto.Copier_HeroDungeonCatalogItemDto _copier1;
        /// <summary>
        /// Copier for member lists, shared by SaveDungeonRosterAsync, SaveSpecialEmergencyTeamAsync
        /// and SetSystemDefaultHeroAsync.
        /// </summary>
        private readonly global::Orleans.Serialization.Codecs.ListCopier<global::CalsaBex.Application.Contracts.Dto.HeroDungeonMemberDto> _copier2;
        /// <summary>
        /// Copier for string lists, used by SaveSpecialEmergencyTeamAsync and
        /// SaveUiMasterSceneSettingsAsync.
        /// </summary>
        private readonly global::Orleans.Serialization.Codecs.ListCopier<string> _copier3;
        /// <summary>
        /// Copier for the single member passed to RefreshHeroSummaryAsync.
        /// </summary>
        private readonly global::OrleansCodeGen.CalsaBex.Application.Contracts.Dto.Copier_HeroDungeonMemberDto _copier4;

        /// <summary>
        /// The base constructor receives the shared reference state and the grain id span.
        /// CodecProvider, used below, is inherited from the base class, so the copiers are resolved
        /// only after the base constructor has run.
        /// </summary>
        public Proxy_CalsaBex_Orleans_IHeroDungeonConfigurationGrain(global::Orleans.Runtime.GrainReferenceShared arg0, global::Orleans.Runtime.IdSpan arg1) : base(arg0, arg1)
        {
            // Each copier is fetched from the codec provider once per proxy, so later calls do not
            // look it up again.
            this._copier0 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.ListCopier<global::CalsaBex.Application.Contracts.Dto.HeroDungeonCatalogItemDto>>(this, this.CodecProvider);
            this._copier1 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::OrleansCodeGen.CalsaBex.Application.Contracts.Dto.Copier_HeroDungeonCatalogItemDto>(this, this.CodecProvider);
            this._copier2 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.ListCopier<global::CalsaBex.Application.Contracts.Dto.HeroDungeonMemberDto>>(this, this.CodecProvider);
            this._copier3 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.ListCopier<string>>(this, this.CodecProvider);
            this._copier4 = global::Orleans.Serialization.GeneratedCodeHelpers.OrleansGeneratedCodeHelper.GetService<global::OrleansCodeGen.CalsaBex.Application.Contracts.Dto.Copier_HeroDungeonMemberDto>(this, this.CodecProvider);
        }
        /// <summary>
        /// Sends the catalog list and returns a list of rosters.
        /// </summary>
        global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::CalsaBex.Application.Contracts.Dto.HeroDungeonRosterDto>> global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain.EnsureCatalogAsync(global::System.Collections.Generic.List<global::CalsaBex.Application.Contracts.Dto.HeroDungeonCatalogItemDto> arg0)
        {
            var request = new global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHeroDungeonConfigurationGrain_GrainReference_9C83D4BC();
            // A pooled copy context is taken for the deep copies and returned when the using block
            // ends, after the request has been handed to InvokeAsync.
            using (var ctx = base.CopyContextPool.GetContext())
            {
                // The deep copy isolates the request from later changes the caller makes to its
                // list or to the items in it.
                request.arg0 = this._copier0.DeepCopy(arg0, ctx);
                var resultTask =  base.InvokeAsync<global::System.Collections.Generic.List<global::CalsaBex.Application.Contracts.Dto.HeroDungeonRosterDto>>(request);
                // InvokeAsync yields a ValueTask, and AsTask converts it because the interface
                // method returns Task.
                return resultTask.AsTask();
            }
        }
        
        /// <summary>
        /// There is only a string argument, so no copy context is needed and the value is stored
        /// directly.
        /// </summary>
        global::System.Threading.Tasks.Task<global::CalsaBex.Application.Contracts.Dto.HeroDungeonRosterDto> global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain.GetDungeonAsync(string arg0)
        {
            var request = new global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHeroDungeonConfigurationGrain_GrainReference_3ADDEE4B();
            request.arg0 = arg0;
            var resultTask =  base.InvokeAsync<global::CalsaBex.Application.Contracts.Dto.HeroDungeonRosterDto>(request);
            return resultTask.AsTask();
        }
        
        /// <summary>
        /// Deep-copies the catalog item and the member list; the nullable int is a value type and
        /// is assigned as it is.
        /// </summary>
        global::System.Threading.Tasks.Task<global::CalsaBex.Application.Contracts.Dto.HeroDungeonRosterDto> global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain.SaveDungeonRosterAsync(global::CalsaBex.Application.Contracts.Dto.HeroDungeonCatalogItemDto arg0, global::System.Collections.Generic.List<global::CalsaBex.Application.Contracts.Dto.HeroDungeonMemberDto> arg1, int? arg2)
        {
            var request = new global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHeroDungeonConfigurationGrain_GrainReference_F93F0CD1();
            using (var ctx = base.CopyContextPool.GetContext())
            {
                request.arg0 = this._copier1.DeepCopy(arg0, ctx);
                request.arg1 = this._copier2.DeepCopy(arg1, ctx);
                // int? is copied by value on assignment, so it needs no copier.
                request.arg2 = arg2;
                var resultTask =  base.InvokeAsync<global::CalsaBex.Application.Contracts.Dto.HeroDungeonRosterDto>(request);
                return resultTask.AsTask();
            }
        }
        
        /// <summary>
        /// No arguments, so the request is sent as created.
        /// </summary>
        global::System.Threading.Tasks.Task<global::CalsaBex.Application.Contracts.Dto.HeroSpecialEmergencyTeamDto> global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain.GetSpecialEmergencyTeamAsync()
        {
            var request = new global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHeroDungeonConfigurationGrain_GrainReference_78338B39();
            var resultTask =  base.InvokeAsync<global::CalsaBex.Application.Contracts.Dto.HeroSpecialEmergencyTeamDto>(request);
            return resultTask.AsTask();
        }
        
        /// <summary>
        /// Both lists are deep-copied inside one copy context: the name list with the string-list
        /// copier and the members with the member-list copier.
        /// </summary>
        global::System.Threading.Tasks.Task<global::CalsaBex.Application.Contracts.Dto.HeroSpecialEmergencyTeamDto> global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain.SaveSpecialEmergencyTeamAsync(global::System.Collections.Generic.List<string> arg0, global::System.Collections.Generic.List<global::CalsaBex.Application.Contracts.Dto.HeroDungeonMemberDto> arg1, int? arg2)
        {
            var request = new global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHeroDungeonConfigurationGrain_GrainReference_450B8EDC();
            using (var ctx = base.CopyContextPool.GetContext())
            {
                request.arg0 = this._copier3.DeepCopy(arg0, ctx);
                request.arg1 = this._copier2.DeepCopy(arg1, ctx);
                request.arg2 = arg2;
                var resultTask =  base.InvokeAsync<global::CalsaBex.Application.Contracts.Dto.HeroSpecialEmergencyTeamDto>(request);
                return resultTask.AsTask();
            }
        }
        
        /// <summary>
        /// Sends the parameterless settings request and returns the settings DTO.
        /// </summary>
        global::System.Threading.Tasks.Task<global::CalsaBex.Application.Contracts.Dto.UiMasterSceneSettingsDto> global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain.GetUiMasterSceneSettingsAsync()
        {
            var request = new global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHeroDungeonConfigurationGrain_GrainReference_D552BFFD();
            var resultTask =  base.InvokeAsync<global::CalsaBex.Application.Contracts.Dto.UiMasterSceneSettingsDto>(request);
            return resultTask.AsTask();
        }
        
        /// <summary>
        /// The two strings are assigned before the copy context is opened, and only the string list
        /// is deep-copied inside it.
        /// </summary>
        global::System.Threading.Tasks.Task<global::CalsaBex.Application.Contracts.Dto.UiMasterSceneSettingsDto> global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain.SaveUiMasterSceneSettingsAsync(string arg0, string arg1, global::System.Collections.Generic.List<string> arg2, int? arg3)
        {
            var request = new global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHeroDungeonConfigurationGrain_GrainReference_CEBB82D9();
            request.arg0 = arg0;
            request.arg1 = arg1;
            // The context is opened only around the one argument that needs copying.
            using (var ctx = base.CopyContextPool.GetContext())
            {
                request.arg2 = this._copier3.DeepCopy(arg2, ctx);
                request.arg3 = arg3;
                var resultTask =  base.InvokeAsync<global::CalsaBex.Application.Contracts.Dto.UiMasterSceneSettingsDto>(request);
                return resultTask.AsTask();
            }
        }
        
        /// <summary>
        /// Parameterless call that returns a HeroDungeonMemberDto.
        /// </summary>
        global::System.Threading.Tasks.Task<global::CalsaBex.Application.Contracts.Dto.HeroDungeonMemberDto> global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain.GetSystemDefaultHeroAsync()
        {
            var request = new global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHeroDungeonConfigurationGrain_GrainReference_2A80710E();
            var resultTask =  base.InvokeAsync<global::CalsaBex.Application.Contracts.Dto.HeroDungeonMemberDto>(request);
            return resultTask.AsTask();
        }

        /// <summary>
        /// The interface method has no result value, so its task completes with no value.
        /// </summary>
        global::System.Threading.Tasks.Task global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain.SetSystemDefaultHeroAsync(string arg0, global::System.Collections.Generic.List<global::CalsaBex.Application.Contracts.Dto.HeroDungeonMemberDto> arg1)
        {
            var request = new global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHeroDungeonConfigurationGrain_GrainReference_F414EA0F();
            request.arg0 = arg0;
            using (var ctx = base.CopyContextPool.GetContext())
            {
                request.arg1 = this._copier2.DeepCopy(arg1, ctx);
                // Uses the non-generic InvokeAsync because this request type carries no result
                // type.
                var resultTask = base.InvokeAsync(request);
                return resultTask.AsTask();
            }
        }

        /// <summary>
        /// Deep-copies the single member object and returns the int result.
        /// </summary>
        global::System.Threading.Tasks.Task<int> global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain.RefreshHeroSummaryAsync(global::CalsaBex.Application.Contracts.Dto.HeroDungeonMemberDto arg0)
        {
            var request = new global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHeroDungeonConfigurationGrain_GrainReference_03922E00();
            using (var ctx = base.CopyContextPool.GetContext())
            {
                request.arg0 = this._copier4.DeepCopy(arg0, ctx);
                var resultTask =  base.InvokeAsync<int>(request);
                return resultTask.AsTask();
            }
        }
        
        /// <summary>
        /// String-only call, sent without a copy context.
        /// </summary>
        global::System.Threading.Tasks.Task<int> global::CalsaBex.Orleans.IHeroDungeonConfigurationGrain.RemoveHeroAsync(string arg0)
        {
            var request = new global::OrleansCodeGen.CalsaBex.Orleans.Invokable_IHeroDungeonConfigurationGrain_GrainReference_12FAB87E();
            request.arg0 = arg0;
            var resultTask =  base.InvokeAsync<int>(request);
            return resultTask.AsTask();
        }
    }
}
