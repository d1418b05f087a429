/*
 * Throws ArgumentNullException carrying the given parameter name when the value is null; otherwise
 * returns without effect.
 */
namespace System.Timers
{
    internal static class Check
    {
        public static void NotNull(object? value, string parameterName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(parameterName);
            }
        }
    }
}
