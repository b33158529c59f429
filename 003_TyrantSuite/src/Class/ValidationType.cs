using System;

namespace TyrantSuite.Class
{
    // Enum định nghĩa các kiểu validation
    public enum ValidationType
    {
        /// <summary>
        /// Zero value, so an unset ValidationType defaults to no validation.
        /// </summary>
        None,
        IP,
        Port,
        Byte,
        UInt16,
        PositiveInt,
        Hex
    }
}
