namespace Sync.Common.Utils.Attributes
{
    using System;

    /// <summary>
    ///     Attribute used to indicate immutable classes/interfaces. The source code of the immutable class
    ///     can't be changed and all derived classes/interfaces should also be marked with this attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = false, Inherited = true)]
    public class ImmutableAttribute : Attribute
    {
    }
}
