/*
 * Moves personalization data out of the database. The rows of Mappings are written to a JSON file
 * before that table is dropped. Then the synced folder tree in Items is reduced to the points
 * where the selective-sync flag changes, and those points are written to a second JSON file. Both
 * files go into DataFolderPath, and each is written only when it has at least one entry. The
 * nested ItemRow, Item and TreeNode types carry the folder rows while the tree is built and
 * walked.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.Repository.Impl;
using Path = System.IO.Path;

namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Schema
{
    /// <summary>
    /// <see cref="ISchemaContext"/> version update from version 22 to version 23.
    /// 
    /// Changes in the schema:
    /// 1) "Mappings" table for storing prepared synchronized folders (Personalization) is dropped.
    /// 
    /// Additional changes:
    /// 1) Exports prepared folders (Personalization) to JSON file.
    /// 2) Exports personalized selective-sync settings to JSON file.
    /// </summary>
    public sealed class SchemaUpdate23 : SchemaUpdate
    {
        /// <summary>
        /// The mappings must be read before DropMappingsTable removes them. The sync-settings
        /// export reads only Items, so it can run after the drop.
        /// </summary>
        protected override void DoExecute()
        {
            /* step 1: export data */
            ExportMappings();
            
            /* step 2: update schema */
            DropMappingsTable();

            /* step 3: export data */
            ExportSelectiveSyncSettings();
        }

        /// <summary>
        /// Walks the tree depth-first and records a folder only where its IsSyncExplicitlyDisabled
        /// flag differs from its parent's, with roots compared against false. For example, an
        /// enabled root, a disabled child, a disabled grandchild and an enabled great-grandchild
        /// give two entries: the child with IsSyncEnabled false and the great-grandchild with
        /// IsSyncEnabled true. The grandchild matches its parent and is skipped.
        /// </summary>
        static void TraverseSyncSettings(TreeNode<Item> parentNode, ICollection<PersonalizationSyncSettingV1Dto> list, bool isSyncExplicitlyDisabled = false)
        {
            var item = parentNode.Value;

            if (item.IsSyncExplicitlyDisabled != isSyncExplicitlyDisabled)
            {
                list.Add(new PersonalizationSyncSettingV1Dto
                    {
                        ServerPath = item.ServerPath.ToString(),
                        FileSpacePath = item.FileSpacePath.ToString(),
                        IsSyncEnabled = !item.IsSyncExplicitlyDisabled
                    });
            }

            foreach (var childNode in parentNode.Children)
            {
                TraverseSyncSettings(childNode, list, parentNode.Value.IsSyncExplicitlyDisabled);
            }
        }

        // do not move this class to the CTOR. It risks a class initializer run failure due to NLog not being initialized
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Fixed file names under DataFolderPath. File.WriteAllText overwrites an existing file
        /// with the same name.
        /// </summary>
        static readonly string ExportMappingsFileName = "Personalization_v1_Mappings.json";
        static readonly string ExportSyncSettingsFileName = "Personalization_v1_SyncSettings.json";

        /// <summary>
        /// Shape of each entry in the mappings JSON file; every value is kept as the string read
        /// from the table.
        /// </summary>
        [Serializable]
        public class PersonalizationMappingV1Dto
        {
            public string LocalPath { get; set; }
            public string ServerPath { get; set; }
            public string FileSpacePath { get; set; }
            public string MappingState { get; set; }
        }

        [Serializable]
        public class PersonalizationSyncSettingV1Dto
        {
            public string ServerPath { get; set; }

            public string FileSpacePath { get; set; }

            /// <summary>
            /// If true, then sync for this folder and descendands will be enabled. If false then sync will be disabled for the folder and all of its descendants.
            /// </summary>
            public bool IsSyncEnabled { get; set; }
        }

        /// <summary>
        /// Serializes the whole object with Json.NET's default settings and replaces any existing
        /// content of the file.
        /// </summary>
        static void JsonSerialize<TObject>(TObject list, string filePath)
        {
            File.WriteAllText(filePath, JsonConvert.SerializeObject(list));
        }

        void DropMappingsTable()
        {
            using (var command = Context.GetCommand("DROP TABLE Mappings"))
            {
                command.ExecuteNonQuery();
            }
        }

        void ExportSelectiveSyncSettings()
        {
            // Rows are keyed by ID so that each folder's FilespaceID can be resolved to the row of
            // its file-space folder in the tree-building loop.
            var itemRows = new Dictionary<Guid, ItemRow>();

            // Only folder rows with ServerVersionState 1 are read. They are ordered by
            // ServerPathLevel so that shallower folders come first.
            using (var command = Context.GetCommand(@"SELECT ID, ServerPath, FilespaceID, IsSyncExplicitlyDisabled 
                    FROM Items 
                    WHERE IsFolder = 1 AND ServerVersionState = 1
                    ORDER BY ServerPathLevel ASC"))

            using (var reader = new DataReaderWrapper(command.ExecuteReader()))
            {

                while (reader.Read())
                {
                    var itemId = reader.GetValue<Guid>("ID");
                    itemRows.Add(itemId, new ItemRow
                        {
                            Id = itemId,
                            ServerPath = reader.GetValue<string>("ServerPath"),
                            FilespaceId = reader.GetValue<Guid>("FilespaceID"),
                            IsSyncExplicitlyDisabled = reader.GetValue<bool>("IsSyncExplicitlyDisabled")
                        });
                }
            }

            // create tree
            var root = new List<TreeNode<Item>>();
            var dict = new Dictionary<ServerItemKey, TreeNode<Item>>();

            foreach (var rowPair in itemRows)
            {
                var row = rowPair.Value;

                // The file-space folder of every selected row must itself be among the selected
                // rows; otherwise this indexer throws KeyNotFoundException and the export stops.
                var fileSpaceRow = itemRows[row.FilespaceId];

                var item = new Item(new ServerPath(row.ServerPath), 
                                    new ServerPath(fileSpaceRow.ServerPath),
                                    row.IsSyncExplicitlyDisabled);

                var thisKey = item.GetItemServerKey();
                // The parent lookup only finds nodes registered earlier in this loop, so a parent
                // must be handled before its children. A folder whose parent key is null or not
                // yet in dict becomes a root.
                var parentKey = thisKey.GetParentKey() as ServerItemKey;

                TreeNode<Item> parentNode = null;
                if (parentKey != null)
                {
                    dict.TryGetValue(parentKey, out parentNode);
                }

                var node = new TreeNode<Item>(parentNode, item);
                if (parentNode == null)
                {
                    root.Add(node);
                }
                else
                {
                    parentNode.Children.Add(node);    
                }

                // A duplicate key still gets its node placed in the tree, but only the first node
                // is registered, so later children attach under the first node.
                if (!dict.ContainsKey(thisKey)) 
                { 
                    dict.Add(thisKey, node); 
                }
                else
                {
                    Logger.Warn(string.Format("Duplicate server item '{0}' found in database. Ignored.", thisKey));
                }
            }

            var exportedSettings = new List<PersonalizationSyncSettingV1Dto>();

            // traverse tree
            foreach (var node in root)
            {
                TraverseSyncSettings(node, exportedSettings);
            }

            // save
            if (exportedSettings.Count > 0)
            {
                JsonSerialize(exportedSettings, Path.Combine(DataFolderPath, ExportSyncSettingsFileName)); 
            }
        }

        /// <summary>
        /// Folder data used to build the tree key. GetItemServerKey derives a ServerItemKey from
        /// the server path combined with its file-space path.
        /// </summary>
        class Item
        {
            public Item(ServerPath serverPath, ServerPath fileSpacePath, bool isSyncExplicitlyDisabled)
            {
                Guard.NotNull(serverPath, "serverPath");
                Guard.NotNull(fileSpacePath, "fileSpacePath");

                ServerPath = serverPath;
                FileSpacePath = fileSpacePath;
                IsSyncExplicitlyDisabled = isSyncExplicitlyDisabled;
            }

            public ServerPath ServerPath { get; private set; }

            public ServerPath FileSpacePath { get; private set; }

            public bool IsSyncExplicitlyDisabled { get; private set; }

            public ServerItemKey GetItemServerKey()
            {
                return ItemKeyExtensions.GetFolderServerKey(ServerPath, FileSpacePath);
            }
        }

        class TreeNode<T>
        {
            public TreeNode(TreeNode<T> parent, T value)
            {
                Parent = parent;
                Children = new List<TreeNode<T>>();
                Value = value;
            }

            public TreeNode<T> Parent { get; private set; }

            public T Value { get; private set; }

            public List<TreeNode<T>> Children { get; private set; }
        }

        class ItemRow
        {
            public Guid Id { get; set; }

            public string ServerPath { get; set; }

            public Guid FilespaceId { get; set; }

            public bool IsSyncExplicitlyDisabled { get; set; }
        }

        /// <summary>
        /// Reads every Mappings row, with all four columns taken as strings, into DTOs. The table
        /// still exists at this point because DoExecute calls this method first.
        /// </summary>
        void ExportMappings()
        {
            var exportedMappings = new List<PersonalizationMappingV1Dto>();

            using (var command = Context.GetCommand(@"SELECT LocalPath, ServerPath, FileSpacePath, MappingState 
                    FROM Mappings"))
            using (var reader = new DataReaderWrapper(command.ExecuteReader()))
            {
                while (reader.Read())
                {
                    exportedMappings.Add(new PersonalizationMappingV1Dto
                        {
                            LocalPath = reader.GetValue<string>("LocalPath"),
                            ServerPath = reader.GetValue<string>("ServerPath"),
                            FileSpacePath = reader.GetValue<string>("FileSpacePath"),
                            MappingState = reader.GetValue<string>("MappingState"),
                        });
                }
            }

            if (exportedMappings.Count > 0)
            {
                JsonSerialize(exportedMappings, Path.Combine(DataFolderPath, ExportMappingsFileName));    
            }
        }
    }
}
