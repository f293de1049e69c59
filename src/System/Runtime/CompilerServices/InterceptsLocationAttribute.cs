/*
 * Declares the attribute the C# compiler reads to redirect a call to an interceptor method. It is
 * internal and hidden from editors, and its constructor keeps nothing because the compiler reads
 * the arguments itself.
 */
#nullable enable
namespace System.Runtime.CompilerServices
{
    [global::System.CodeDom.Compiler.GeneratedCode("AutoLoggerMessageGenerator", "1.0.17.0")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.AttributeUsage(global::System.AttributeTargets.Method, AllowMultiple = true)]
    internal sealed class InterceptsLocationAttribute : global::System.Attribute
    {
        public InterceptsLocationAttribute(int version, string data)
        {
        }
    }
}
#nullable disable
