/*
 * Represents slash-separated server paths whose segments compare case-insensitively but
 * normalization-sensitively. Below the root, the first segment names an identity and the second a
 * top-level folder. The static constructor fills two lookup tables between TopLevelFoldersName
 * values and their string names. Each instance works out its Identity on construction from its
 * parent chain. The CreatePath overrides and the typed Append, ancestor and replace wrappers let
 * base-class operations return ServerPath instances.
 */
namespace Sync.Common.Entities.FileSystem
{
    using Sync.Common.Contracts;
    using Sync.Common.Entities.Identities;
    using Sync.Common.Utils.Extensions;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Caching;

    public sealed partial class ServerPath : Path
    {
        private const char SeparatorChar = '/';
        private const string SeparatorString = "/";

        private const int TopLevelFolderSegmentCount = 3;

        /// <summary>
        /// This named cache is shared by all ServerPath instances and is handed to the base class
        /// through PathsCache.
        /// </summary>
        private static readonly MemoryCache ServerPathsCache =
            new MemoryCache("Sync.Common.Entities.FileSystem.Paths.Server");

        private static readonly Dictionary<string, TopLevelFoldersName> TopLevelFoldersByNameDictionary =
            new Dictionary<string, TopLevelFoldersName>(StringComparer.OrdinalIgnoreCase);

        private static readonly Dictionary<TopLevelFoldersName, string> TopLevelFoldersByEnumValue =
            new Dictionary<TopLevelFoldersName, string>();

        static ServerPath()
        {
            // Distinct drops enum members that share a value. Without it, the Add calls would
            // throw on the repeated key.
            foreach (TopLevelFoldersName topLevelFoldersName in Enum.GetValues(typeof(TopLevelFoldersName)).Cast<TopLevelFoldersName>().Distinct())
            {
                var name = topLevelFoldersName.GetStringValue();
                TopLevelFoldersByEnumValue.Add(topLevelFoldersName, name);

                // Attachments is left out of the name-to-enum table, so TopLevelFolderName returns
                // null for it while the enum-to-name table still resolves its name.
                if (topLevelFoldersName != TopLevelFoldersName.Attachments)
                {
                    TopLevelFoldersByNameDictionary.Add(name, topLevelFoldersName);
                }
            }
        }

        public ServerPath(string path)
            : this(CreateSplittedPath(path, SeparatorChar))
        {
            // The chained constructor runs first, so the string is split before these checks
            // reject a null, empty or non-slash-leading path.
            Guard.NotNullOrEmpty(path, "path");
            Guard.Requires(path[0] == SeparatorChar, "path", string.Format(@"should starts with '{0}'", SeparatorChar));
        }

        private ServerPath(ServerPath parent, string name)
            : base(parent, name)
        {
            this.SetIdentity();
        }

        private ServerPath(SplittedPath splittedPath)
            : base(splittedPath, UnicodePathComparer.NormalizationSensitiveCaseInsensitive)
        {
            this.SetIdentity();
        }

        public Identity Identity { get; private set; }

        public bool IsSyncFolder
        {
            get
            {
                // This is true only at top-level depth, and only when the last segment matches the
                // FileSync name, ignoring case.
                return this.IsTopLevelFolder && Name.Equals(TopLevelFoldersByEnumValue[TopLevelFoldersName.FileSync], StringComparison.OrdinalIgnoreCase);
            }
        }
        
        public TopLevelFoldersName? TopLevelFolderName
        {
            get
            {
                // This returns null at any depth other than top level, and also for names missing
                // from the table, which includes Attachments.
                return SegmentCount == TopLevelFolderSegmentCount && TopLevelFoldersByNameDictionary.ContainsKey(Name)
                           ? TopLevelFoldersByNameDictionary[Name]
                           : (TopLevelFoldersName?)null;
            }
        }

        public bool IsFileSpaceFolder
        {
            get
            {
                // A segment count of two is one level below the root, the identity segment.
                return SegmentCount == 2;
            }
        }

        public bool IsTopLevelFolder
        {
            get
            {
                return SegmentCount == TopLevelFolderSegmentCount;
            }
        }

        public bool IsAttachmentsFolder
        {
            get
            {
                // This looks at the third segment, which is the top-level folder name. It is
                // therefore true for the attachments folder and for everything beneath it.
                return SegmentCount >= TopLevelFolderSegmentCount
                       && this.Skip(TopLevelFolderSegmentCount - 1).First().Equals(TopLevelFoldersByEnumValue[TopLevelFoldersName.Attachments], StringComparison.OrdinalIgnoreCase);
            }
        }

        public bool IsRootAttachmentsFolder
        {
            get
            {
                return IsTopLevelFolder
                       && Name.Equals(TopLevelFoldersByEnumValue[TopLevelFoldersName.Attachments], StringComparison.OrdinalIgnoreCase);
            }
        }

        public override int Length
        {
            get
            {
                // Adds one separator per segment after the first, or a single separator for the
                // root alone. For example, three segments get two separators added to their summed
                // lengths.
                return this.Sum(segment => segment.Length) + (IsRoot ? 1 : this.SegmentCount - 1);
            }
        }

        public new ServerPath Parent
        {
            get
            {
                return (ServerPath)base.Parent;
            }
        }

        protected override MemoryCache PathsCache
        {
            get
            {
                return ServerPathsCache;
            }
        }

        public static ServerPath CreateTopLevelFolderPath(Identity identity, TopLevelFoldersName folderKey)
        {
            Guard.NotNull(identity, "identity");

            return new ServerPath(identity, TopLevelFoldersByEnumValue[folderKey]);
        }

        public static ServerPath CreateSyncFolderPath(Identity identity)
        {
            Guard.NotNull(identity, "identity");

            return new ServerPath(identity, TopLevelFoldersByEnumValue[TopLevelFoldersName.FileSync]);
        }

        public static ServerPath CreateFileSpacePath(Identity identity)
        {
            Guard.NotNull(identity, "identity");

            return new ServerPath(identity);
        }

        public static ServerPath CreateAttachmentsFolderPath(Identity identity)
        {
            Guard.NotNull(identity, "identity");

            return new ServerPath(identity, TopLevelFoldersByEnumValue[TopLevelFoldersName.Attachments]);
        }
        
        public new ServerPath Append(string relativePath)
        {
            return (ServerPath)base.Append(relativePath);
        }

        public new ServerPath Append(params string[] relativePaths)
        {
            return (ServerPath)base.Append(relativePaths);
        }

        public new ServerPath Append(IEnumerable<string> relativePaths)
        {
            return (ServerPath)base.Append(relativePaths);
        }

        public new ServerPath GetAncestorPath(int depth)
        {
            return (ServerPath)base.GetAncestorPath(depth);
        }

        public new ServerPath ReplaceLastSegment(string path)
        {
            return (ServerPath)base.ReplaceLastSegment(path);
        }

        public new ServerPath ReplaceSegment(int index, string path)
        {
            return (ServerPath)base.ReplaceSegment(index, path);
        }

        protected override Path CreatePath(string path)
        {
            // An empty string is mapped to "/" so that the public constructor's non-empty and
            // leading-slash checks accept it.
            return new ServerPath(path.Length == 0 ? SeparatorString : path);
        }

        protected override Path CreatePath(Path parentPath, string name)
        {
            return new ServerPath((ServerPath)parentPath, name);
        }

        protected override string FormatPath()
        {
            // Formatting recurses through the parent's formatted string. The root yields "/", and
            // a direct child of the root yields "/name" instead of "//name".
            if (IsRoot)
            {
                return SeparatorString;
            }

            if (!this.Parent.IsRoot)
            {
                return this.Parent.ToFormattedString() + SeparatorChar + this.Name;
            }

            return SeparatorChar + this.Name;
        }

        private void SetIdentity()
        {
            // The root has no parent and keeps a null Identity. A direct child of the root creates
            // an identity from its own name. Deeper paths inherit the parent's identity, which
            // must already be set.
            if (this.Parent != null)
            {
                this.Identity = Parent.Parent == null
                             ? Identity.Create(this.Name)
                             : this.Parent.Identity;
            }
        }
    }
}
