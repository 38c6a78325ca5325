/*
 * String helpers for building patterns: one puts a backslash before chosen characters, the other
 * swaps a leading prefix once.
 */
namespace Sync.Common.Entities.Policies.Rules
{
    internal static class PatternStringExtensions
    {
        public static string EscapeSymbols(this string inputString, string symbolsToEscape)
        {
            var result = inputString;
            // Symbols are handled in order, so a backslash listed after other symbols also escapes
            // the backslashes inserted before it; e.g. "a.b" with "." gives "a\.b".
            foreach (var symbol in symbolsToEscape)
            {
                result = result.Replace(symbol.ToString(), string.Format("\\{0}", symbol));
            }
            return result;
        }

        public static string ReplaceLeading(this string inputString, string oldLeadingValue, string newLeadingValue)
        {
            // An empty oldLeadingValue always matches, so newLeadingValue is simply prepended.
            return inputString.StartsWith(oldLeadingValue)
                       ? newLeadingValue + inputString.Substring(oldLeadingValue.Length)
                       : inputString;
        }
    }
}
