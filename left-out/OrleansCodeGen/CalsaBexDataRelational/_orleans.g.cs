using global::Orleans;

#pragma warning disable CS0618 // Type or member is obsolete
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
#pragma warning disable CS1572 // XML comment has a param tag, but there is no parameter by that name
#pragma warning disable CS1573 // Parameter has no matching param tag in the XML comment (but other parameters do)
#pragma warning disable CA1812 // Avoid uninstantiated internal classes
#pragma warning disable CA1819 // Properties should not return arrays
#pragma warning disable CA1849 // Call async methods when in an async method
#pragma warning disable CA2007 // Consider calling ConfigureAwait on the awaited task
#pragma warning disable IDE0008
#pragma warning disable IDE0060 // Remove unused parameter
#pragma warning disable SA1001
#pragma warning disable SA1027
#pragma warning disable SA1028
#pragma warning disable SA1116
#pragma warning disable SA1119
#pragma warning disable SA1129
#pragma warning disable SA1200
#pragma warning disable SA1202
#pragma warning disable SA1204
#pragma warning disable SA1314
#pragma warning disable SA1316
#pragma warning disable SA1403
#pragma warning disable SA1502
#pragma warning disable SA1649

namespace OrleansCodeGen.CalsaBexDataRelational {
    #pragma warning disable CS7034 // The 'scoped' modifier of parameter doesn't match target 'ScopedAttribute'
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class Metadata_CalsaBexDataRelational : global::Orleans.Serialization.Configuration.TypeManifestProviderBase {
        protected override void ConfigureInner(global::Orleans.Serialization.Configuration.TypeManifestOptions config) {
        }
    }
    #pragma warning restore CS7034 // The 'scoped' modifier of parameter doesn't match target 'ScopedAttribute'
}

namespace Microsoft.CodeAnalysis
{
    #if !MICROSOFT_CODEANALYSIS_EMBEDDEDATTRIBUTE_INTERNALPROCESSOR_SOURCEGENERATIONHELPER_EXCLUDE
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "10.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class EmbeddedAttribute : global::System.Attribute
    {
        public EmbeddedAttribute()
        {
        }
    }
    #endif
}

namespace System.Runtime.CompilerServices
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("AutoLoggerMessageGenerator", "1.0.17.0")]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.AttributeUsage(global::System.AttributeTargets.Method, AllowMultiple = true)]
    internal sealed class InterceptsLocationAttribute : global::System.Attribute
    {
        public InterceptsLocationAttribute(int version, string data)
        {
        }
    }
}
