using System;

namespace Zalrotor.Core.Definitions
{
    /// <summary>
    /// A setting whose value is hidden when shown, such as a password.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ObscuredAttribute : Attribute
    {
    }

    /// <summary>
    /// A setting that must hold a value while the extension is active.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ActiveStateRequiredAttribute : Attribute
    {
    }

    /// <summary>
    /// A setting that the extension writes and the user only reads.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ReadonlyAttribute : Attribute
    {
    }
}
