/*
 * Builds, once in the static constructor, the set of characters not allowed in file names and a
 * compiled regex that matches runs of them. The rest of the class hands out a copy of that set or
 * replaces matching runs in a string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Common.IO
{
	public static class FileNameHelper
	{
		private static readonly char[] UnsafeFileNameChars;
		private static readonly Regex ReplaceUnsafeFileNameCharsRegex;

		static FileNameHelper()
		{
			var unsafeChars = new List<char> { '<', '>', ':', '\"', '/', '\\', '|', '?', '*' };
			// Adds the control characters with codes 0 through 31.
			for (var i = 0; i <= 31; ++i)
				unsafeChars.Add((char)i);

			UnsafeFileNameChars = unsafeChars.ToArray();
			// The characters are escaped so that ones such as backslash keep their literal meaning
			// inside the class. The trailing plus treats a whole run as one match, so "a<>b" with
			// replacement "_" becomes "a_b".
			ReplaceUnsafeFileNameCharsRegex = new Regex(string.Format("[{0}]+", Regex.Escape(new string(UnsafeFileNameChars))), RegexOptions.Compiled);
		}

		public static char[] GetUnsafeFileNameChars()
		{
			// Returns a clone so that callers cannot alter the shared static array.
			return (char[])UnsafeFileNameChars.Clone();
		}

		public static string ReplaceUnsafeFileNameChars(string str, string replacement)
		{
			Guard.NotNull(str, "str");
			Guard.NotNull(replacement, "replacement");

			return ReplaceUnsafeFileNameCharsRegex.Replace(str, replacement);
		}
	}
}
