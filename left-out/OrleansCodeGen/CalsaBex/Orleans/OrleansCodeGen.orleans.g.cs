namespace OrleansCodeGen.CalsaBex.Orleans {
    using global::Orleans;
    using global::Orleans.Runtime;
    using global::Orleans.Serialization;
    using global::Orleans.Serialization.Codecs;
    using global::Orleans.Serialization.GeneratedCodeHelpers;
    using global::Orleans.Serialization.Invocation;
    using global::Orleans.Serialization.Serializers;
    using global::Orleans.Serialization.Session;
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "10.0.0.0")]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::Orleans.CompoundTypeAlias("inv", typeof(global::Orleans.Runtime.GrainReference), typeof(global::CalsaBex.Orleans.IPiGrain), "CancelAsync")]
    public sealed class Invokable_IPiGrain_GrainReference_2338C7EE : global::Orleans.Runtime.TaskRequest {
        private global::CalsaBex.Orleans.IPiGrain _target;
        public Invokable_IPiGrain_GrainReference_2338C7EE() {
            this.AddInvokeMethodOptions(global::Orleans.CodeGeneration.InvokeMethodOptions.OneWay);
            this.AddInvokeMethodOptions(global::Orleans.CodeGeneration.InvokeMethodOptions.AlwaysInterleave);
        }
        public override string GetMethodName() {
            return "CancelAsync";
        }
        public override string GetInterfaceName() {
            return "PCode.Orleans.IPiGrain";
        }
        public override string GetActivityName() {
            return "IPiGrain/CancelAsync";
        }
        public override global::System.Type GetInterfaceType() {
            return typeof(global::CalsaBex.Orleans.IPiGrain);
        }
        public override global::System.Reflection.MethodInfo GetMethod() {
            return MethodBackingField;
        }
        public override void SetTarget(global::Orleans.Serialization.Invocation.ITargetHolder holder) {
            this._target = (global::CalsaBex.Orleans.IPiGrain)holder.GetTarget();
        }
        public override object GetTarget() {
            return this._target;
        }
        public override void Dispose() {
            this._target = default;
        }
        protected override global::System.Threading.Tasks.Task InvokeInner() {
            return _target.CancelAsync();
        }

            private static readonly global::System.Reflection.MethodInfo MethodBackingField = OrleansGeneratedCodeHelper.GetMethodInfoOrDefault(typeof(global::CalsaBex.Orleans.IPiGrain), "CancelAsync", null, null);
        }
}
