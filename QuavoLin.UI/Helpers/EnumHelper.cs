/*
 * Turns an enum type into a list of name and value pairs, with each value converted to ushort.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuavoLin.UI.Helpers
{
    public static class EnumHelper
    {
        /// <summary>
        /// Convert.ToUInt16 throws OverflowException for any member whose value is below 0 or above
        /// 65535.
        /// </summary>
        public static List<KeyValuePair<string, ushort>> ToKeyValueList<T>() where T : Enum
        {
            return Enum.GetValues(typeof(T))
                   .Cast<Enum>()
                   .Select(e => new KeyValuePair<string, ushort>(e.ToString(), Convert.ToUInt16(e)))
                   .ToList();
        }
    }
}
