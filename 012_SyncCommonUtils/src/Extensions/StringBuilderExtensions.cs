using System.Text;

namespace Sync.Common.Utils.Extensions
{
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Appends the formatted text and a line terminator.
        /// </summary>
        public static StringBuilder AppendLine(this StringBuilder builder, string format, params object[] args)
        {
            return builder.AppendFormat(format, args).AppendLine();
        }
    }
}
