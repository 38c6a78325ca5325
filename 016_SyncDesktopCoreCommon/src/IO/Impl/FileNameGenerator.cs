/*
 * Produces the next numbered name for a conflicting entry, either by raising an existing bracketed
 * counter or by adding a new one. Files keep their extension after the counter, while folders are
 * numbered on the whole name.
 */
namespace Sync.Desktop.Core.Common.IO.Impl
{
    using System;
    using System.IO;
    using System.Text;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;

    using Path = System.IO.Path;

    public class FileNameGenerator : IFileNameGenerator
    {
        public string GetNextName(string name, FileSystemEntryType type)
        {
            Guard.NotNullOrEmpty(name, "name");

            switch (type)
            {
                case FileSystemEntryType.File:
                    var nameWithoutExtension = Path.GetFileNameWithoutExtension(name);
                    // A file "report.txt" becomes "report(2).txt". A folder "v1.2" becomes
                    // "v1.2(2)", because no extension is split off a folder name.
                    return FileNameGenerator.GetNextName(nameWithoutExtension) + Path.GetExtension(name);
                case FileSystemEntryType.Folder:
                    return FileNameGenerator.GetNextName(name);
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        private static string GetNextName(string name)
        {
            var result = new StringBuilder(name);
            var postfixNumber = 1;

            if (name.Length > 2 &&
                name[name.Length - 1] == ')')
            {
                var lastIndexOf = name.LastIndexOf('(');
                if (lastIndexOf >= 0)
                {
                    // This is the number of characters between the brackets. For "report(3)"
                    // (length 9, '(' at index 6) it is 9-6-2 = 1, so "3" is parsed.
                    var postfixNumberStringLength = (result.Length - lastIndexOf) - 2;

                    int number;
                    if (postfixNumberStringLength > 0 &&
                        int.TryParse(result.ToString(lastIndexOf + 1, postfixNumberStringLength), out number))
                    {
                        // A counter of 1 or less stays as plain text, so "a(1)" gives "a(1)(2)".
                        // Leaving out int.MaxValue keeps the +1 below from overflowing.
                        if (number > 1 &&
                            number < int.MaxValue)
                        {
                            result.Remove(lastIndexOf, postfixNumberStringLength + 2);
                            postfixNumber = number;
                        }
                    }
                }
            }

            // When there is no counter, or it cannot be parsed, numbering starts at 2: "a()"
            // becomes "a()(2)".
            result.Append('(');
            result.Append(postfixNumber + 1);
            result.Append(')');

            return result.ToString();
        }
    }
}
