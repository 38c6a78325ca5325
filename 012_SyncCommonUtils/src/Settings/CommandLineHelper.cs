/*
 * Converts between key/value maps and /key:value command-line text. BuildArgumentsString renders a
 * map and quotes values through PrepareArgumentValue. SplitParameters cuts raw text into arguments
 * while honoring double quotes. ParseParameters reads /key:value arguments into a case-insensitive
 * map, and GetCommandLineWithoutApplicationPath supplies the raw text without the program path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Sync.Common.Utils.Settings
{
    public static class CommandLineHelper
    {
        public static string BuildArgumentsString(IDictionary<string, string> arguments)
        {
            // Pairs are joined by single spaces in the dictionary's enumeration order, so {a: "x
            // y"} becomes /a:"x y".
            return string.Join(" ", arguments.Select(x => "/" + x.Key + ":" + PrepareArgumentValue(x.Value)));
        }

        public static IDictionary<string, string> ParseParameters(IEnumerable<string> rawParameters)
        {
            var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (var arg in rawParameters)
            {
                // Arguments that lack a leading slash, or a colon after the key, are ignored. The
                // first colon splits key from value, so /a:b:c gives key a and value b:c.
                if (arg.StartsWith("/"))
                {
                    var idx = arg.IndexOf(':');
                    if (idx > 0)
                    {
                        var key = arg.Substring(1, idx - 1);
                        var value = arg.Substring(idx + 1);

                        // Only one pair of enclosing quotes is stripped.
                        if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                        {
                            value = value.Substring(1, value.Length - 2);
                        }
                        // only let the first value win
                        if (!parameters.ContainsKey(key))
                            parameters.Add(key, value);
                    }
                }
            }

            return parameters;
        }

        public static string[] SplitParameters(string commandLine)
        {
            var output = new List<String>();

            var index = 0;

            var chars = commandLine.ToCharArray();

            var isInString = false;

            for (var i = 0; i <= chars.Length; ++i)
            {
                var end = i == chars.Length;

                // An unescaped double quote toggles quoted mode, in which whitespace no longer
                // ends an argument.
                if (!end && chars[i] == '"' && (i <= 0 || chars[i - 1] != '\\'))
                    isInString = !isInString;

                if (end || (!isInString && char.IsWhiteSpace(chars[i])))
                {
                    // Repeated whitespace produces empty spans, and these are skipped. For a "b
                    // c", the span from 0 to 1 yields a, and the span from 2 to 7 loses its quotes
                    // and yields b c.
                    if (index < i)
                    {
                        string argument;

                        if (chars[i - 1] == '"' && chars[index] == '"')
                            argument = commandLine.Substring(index + 1, i - index - 2);
                        else
                            argument = commandLine.Substring(index, i - index);

                        // Escaped quotes become plain quotes only after the span is cut.
                        argument = argument.Replace("\\\"", "\"");

                        output.Add(argument);
                    }

                    index = i + 1;
                }
            }

            return output.ToArray();
        }

        public static string GetCommandLineWithoutApplicationPath()
        {
            var commandLine = Environment.CommandLine;
            var applicationPath = Environment.GetCommandLineArgs().First();
            if (!string.IsNullOrEmpty(applicationPath))
            {
                // The raw path is tried before the quoted one, and the remainder keeps its leading
                // space.
                if (commandLine.StartsWith(applicationPath))
                    return commandLine.Substring(applicationPath.Length);

                var quotedApplicationPath = string.Format("\"{0}\"", applicationPath);
                if (commandLine.StartsWith(quotedApplicationPath))
                    return commandLine.Substring(quotedApplicationPath.Length);
            }
            return commandLine;
        }

        private static string PrepareArgumentValue(string input)
        {
            var result = input;

            // A null or empty value becomes a pair of quotes, which the next check leaves
            // unwrapped.
            if (string.IsNullOrEmpty(result))
                result = "\"\"";

            // Only values that contain whitespace and aren't already enclosed in quotes get
            // wrapped, with inner quotes escaped, so a "b" c becomes "a \"b\" c".
            var needToWrapWithQuotes = ((result[0] != '"') || (result[result.Length - 1] != '"')) &&
                                       (result.Any(x => char.IsWhiteSpace(x)));

            if (needToWrapWithQuotes)
            {
                var sb = new StringBuilder(result.Length + 2);
                sb.Append("\"");
                foreach (var c in result)
                {
                    if (c == '"')
                        sb.Append("\\");

                    sb.Append(c);
                }
                sb.Append("\"");
                result = sb.ToString();
            }

            return result;
        }
    }
}
