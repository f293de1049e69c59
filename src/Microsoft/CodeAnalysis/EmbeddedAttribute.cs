using System;

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    ///     This attribute indicates that the file decorated with this attribute is embedded in another assembly.
    /// </summary>
    /// <remarks>
    ///     The attribute is not intended to be used in code of user projects, therefore it is marked as internal.
    /// </remarks>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
        /// <summary>
        /// Marker attribute with no members; being internal, it is visible only within this
        /// assembly.
        /// </summary>
        public EmbeddedAttribute()
        {
        }
    }
}
