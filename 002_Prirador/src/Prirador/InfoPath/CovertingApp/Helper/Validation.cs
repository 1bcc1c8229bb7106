/*
 * Guard helpers that throw with the supplied argument name; a whitespace-only string passes
 * NotNullOrEmpty.
 */
using System;

namespace Prirador.InfoPath.CovertingApp.Helper
{
    static class Validation
    {
        internal static void NotNull(object o, string argumentName)
        {
            if (o == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }

        internal static void NotNullOrEmpty(string s, string argumentName)
        {
            if (string.IsNullOrEmpty(s))
            {
                throw new ArgumentException("Argument must not be null and not empty", argumentName);
            }
        }
    }
}
