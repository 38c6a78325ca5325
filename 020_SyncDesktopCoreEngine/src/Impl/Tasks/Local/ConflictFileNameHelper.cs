/*
 * Builds the file name for a conflicting copy: the base name, then a "(Conflicted copy yyyy-MM-dd"
 * tag with an optional " - for <user>" part, then ")" and the original extension.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Sync.Desktop.Core.Common.IO;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Local
{
	public static class ConflictFileNameHelper
	{
		private static readonly Regex ConflictInfoRegex = new Regex(@"\(Conflicted copy.*\)",
			RegexOptions.IgnoreCase | RegexOptions.Compiled);

		public static string GetConflictFileName(string sourceFileName, DateTime dateTime, string userDisplayName)
		{
			Guard.NotNullOrEmpty(sourceFileName, "sourceFileName");

			// This strips an earlier conflict tag so that tags don't pile up on repeated
			// conflicts. The greedy pattern removes everything from "(Conflicted copy" up to the
			// last ")" in the name.
			sourceFileName = ConflictInfoRegex.Replace(sourceFileName, string.Empty);

			StringBuilder sb = new StringBuilder();
			sb.Append(Path.GetFileNameWithoutExtension(sourceFileName));
			sb.AppendFormat("(Conflicted copy {0}", dateTime.ToString("yyyy-MM-dd"));

			// A blank or whitespace-only display name adds no "for" part. Any other name is
			// trimmed, and unsafe characters are replaced with "_".
			if (!string.IsNullOrWhiteSpace(userDisplayName))
			{
				sb.AppendFormat(" - for {0}", FileNameHelper.ReplaceUnsafeFileNameChars(userDisplayName.Trim(), "_"));
			}

			sb.Append(")");
			sb.Append(Path.GetExtension(sourceFileName));

			return sb.ToString();
		}
	}
}
