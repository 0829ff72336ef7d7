/*
 * String emptiness checks in which whitespace-only strings count as empty; for example, a string
 * of two spaces is not IsNotEmpty.
 */
namespace HyperV_Agent.Utilities
{
    public static class StringExtensions
    {
        public static bool IsNotEmpty(this string str)
        {
            return !string.IsNullOrEmpty(str) && !string.IsNullOrWhiteSpace(str);
        }

        public static bool IsNullOrEmpty(this string str)
        {
            return !IsNotEmpty(str);
        }
    }
}
