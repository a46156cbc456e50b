namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The compiler locates these attributes by their full name, so these internal definitions let
    /// it emit nullable annotations into this assembly. Temporary, until the projects that
    /// reference this one are updated to the latest version.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// Initializes a new instance of <see cref="NullableAttribute"/>.
        /// </summary>
        /// <param name="c">
        /// A value indicating whether the value on the attributed construct
        /// is oblivious, not annotated, or annotated.
        /// </param>
        public NullableAttribute(byte c)
        {
            // The single-value form describes the whole type and is stored as a one-element array,
            // so readers only ever deal with arrays.
            NullableFlags = new byte[] { c };
        }

        /// <summary>
        /// Initializes a new instance of <see cref="NullableAttribute"/>.
        /// </summary>
        /// <param name="c">
        /// A set of values that indicate whether the corresponding constituent type
        /// is oblivious, not annotated, or annotated.
        /// </param>
        public NullableAttribute(byte[] c)
        {
            // The array is stored as passed. It holds one entry per constituent type.
            NullableFlags = c;
        }
    }

    /// <summary>
    /// Specifies the default nullable context.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// This is the default for members inside the attributed construct that carry no
        /// NullableAttribute of their own.
        /// </summary>
        public readonly byte Flag;

        /// <summary>
        /// Initializes a new instance of <see cref="NullableContextAttribute"/>.
        /// </summary>
        /// <param name="c">
        /// A value indicating whether the value on the attributed construct
        /// is oblivious, not annotated, or annotated.
        /// </param>
        public NullableContextAttribute(byte c)
        {
            Flag = c;
        }
    }
}
