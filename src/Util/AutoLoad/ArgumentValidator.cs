using System;

namespace Lantavik.Util.AutoLoad
{
    internal static class ArgumentValidator
    {
        /// <summary>
        /// Throws ArgumentNullException naming the argument when it is null.
        /// </summary>
        public static void AssertNotNull(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}
