namespace Microsoft.CodeAnalysis
{
    using System;

    /// <summary>
    /// Indicates that the compiler created the attributed type or member.
    /// </summary>
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}
