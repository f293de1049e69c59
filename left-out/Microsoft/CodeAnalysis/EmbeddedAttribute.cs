namespace Microsoft.CodeAnalysis
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Runtime.CompilerServices.CompilerGenerated]
#if SYSTEM_PRIVATE_CORELIB
    public
#else
    internal
#endif
    sealed class EmbeddedAttribute : global::System.Attribute
    {
        public EmbeddedAttribute() {}
    }
}
