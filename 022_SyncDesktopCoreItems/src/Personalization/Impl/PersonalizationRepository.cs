/*
 * Persists mapping settings and selective-sync settings in two tables, Mappings and SyncSettings,
 * through the DbRepository base class. Each public method opens its own context, passing any
 * optional transaction to GetContext, runs a single command and disposes the command and context
 * before returning. The constructor registers one patch, numbered 1, that creates both tables and
 * imports rows from version-1 JSON files in the data folder, deleting each file after its import.
 * The mapping and selective-sync managers load through the Get methods and write back with the
 * insert-or-replace and delete methods.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Transactions;
using Sync.Desktop.Core.Common.Repository;
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Configuration;
using NLog;
using Newtonsoft.Json;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Items.Personalization.Impl
{
    public sealed class PersonalizationRepository : DbRepository, IPersonalizationRepository, IPersonalizationRepositoryService
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private readonly IPersonalizationDbConfigurationProvider configurationProvider;

        public PersonalizationRepository(
            IDbConnectionFactory dbConnectionFactory,
            IPersonalizationDbConfigurationProvider configurationProvider)
            : base(dbConnectionFactory, "Personalization")
        {
            // Assigned before the patch is registered because the patch delegate reads the data
            // folder through this provider.
            this.configurationProvider = configurationProvider;
            // GetDataFolder is called inside the patch delegate, so the data folder is read when
            // the patch runs rather than when it is registered.
            this.RegisterPatches(new Patch(1, context => V1Init(context,
                Path.Combine(this.GetDataFolder(), "Personalization_v1_Mappings.json"),
                Path.Combine(this.GetDataFolder(), "Personalization_v1_SyncSettings.json"))));
        }

        /// <summary>
        /// Copies every row into a list before the reader and context are disposed, so the caller
        /// gets a finished result. MappingState is stored as an integer and cast back to the enum
        /// DTO.
        /// </summary>
        public IEnumerable<MappingSettingDto> GetMappingSettings()
        {
            var result = new List<MappingSettingDto>();
            using (var context = this.GetContext())
            {
                using (IDbCommand command = context.GetCommand(@"
                SELECT LocalPath, ServerPath, FileSpacePath, MappingState 
                FROM Mappings"))
                {
                    using (var reader = new DataReaderWrapper(command.ExecuteReader()))
                    {
                        while (reader.Read())
                        {
                            result.Add(new MappingSettingDto
                            {
                                LocalPath = reader.GetValue<string>("LocalPath"),
                                ServerPath = reader.GetValue<string>("ServerPath"),
                                FileSpacePath = reader.GetValue<string>("FileSpacePath"),
                                MappingState = (MappingSettingStateDto)reader.GetValue<int>("MappingState")
                            });
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Mappings has LocalPath as its case-insensitive primary key, so paths that differ only in
        /// letter case share one row.
        /// </summary>
        public void InsertOrReplaceMappingSetting(MappingSettingDto mappingSettingDto, ITransactionAdapter transaction = null)
        {
            using (var context = this.GetContext(transaction))
            {
                using (DbInsertOrReplaceCommand insertOrReplaceCommand = context.GetInsertOrReplaceCommand("Mappings"))
                {
                    // Guarding on IsTraceEnabled skips the transaction lookup and the formatting
                    // when trace logging is off.
                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace("Saving mapping: {0}. Transaction ID: {1}.", mappingSettingDto, GetTransactionID());
                    }
                    insertOrReplaceCommand
                        .AddColumn("LocalPath", mappingSettingDto.LocalPath)
                        .AddColumn("ServerPath", mappingSettingDto.ServerPath)
                        .AddColumn("FileSpacePath", mappingSettingDto.FileSpacePath)
                        .AddColumn("MappingState", mappingSettingDto.MappingState);
                    insertOrReplaceCommand.Execute();
                }
            }
        }

        /// <summary>
        /// Matches on LocalPath alone, under the column's NOCASE collation. Returns true when at
        /// least one row was deleted and false when none matched.
        /// </summary>
        public bool DeleteMappingSetting(MappingSettingDto mappingSettingDto, ITransactionAdapter transaction = null)
        {
            using (var context = this.GetContext(transaction))
            {
                using (IDbCommand command = context.GetCommand(null))
                {
                    command.CommandText = @"
                    DELETE FROM Mappings
                    WHERE LocalPath = @LocalPath";
                    command.AddParameter("@LocalPath", mappingSettingDto.LocalPath);
                    return command.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// Same pattern as GetMappingSettings, reading the three SyncSettings columns into a list.
        /// </summary>
        public IEnumerable<SelectiveSyncSettingDto> GetSelectiveSyncSettings()
        {
            var result = new List<SelectiveSyncSettingDto>();
            using (var context = this.GetContext())
            {
                using (IDbCommand command = context.GetCommand(@"
                SELECT ServerPath, FileSpacePath, IsSyncEnabled 
                FROM SyncSettings"))
                {
                    using (var reader = new DataReaderWrapper(command.ExecuteReader()))
                    {
                        while (reader.Read())
                        {
                            result.Add(new SelectiveSyncSettingDto
                            {
                                ServerPath = reader.GetValue<string>("ServerPath"),
                                FileSpacePath = reader.GetValue<string>("FileSpacePath"),
                                IsSyncEnabled = reader.GetValue<bool>("IsSyncEnabled")
                            });
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// SyncSettings is keyed by ServerPath plus FileSpacePath, so a setting with the same pair,
        /// ignoring case, targets the existing row.
        /// </summary>
        public void InsertOrReplaceSelectiveSyncSetting(SelectiveSyncSettingDto syncSetting, ITransactionAdapter transaction = null)
        {
            using (var context = this.GetContext(transaction))
            {
                using (DbInsertOrReplaceCommand insertOrReplaceCommand = context.GetInsertOrReplaceCommand("SyncSettings"))
                {
                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace("Saving sync setting: {0}. Transaction ID: {1}.", syncSetting, GetTransactionID());
                    }
                    insertOrReplaceCommand
                        .AddColumn("ServerPath", syncSetting.ServerPath)
                        .AddColumn("FileSpacePath", syncSetting.FileSpacePath)
                        .AddColumn("IsSyncEnabled", syncSetting.IsSyncEnabled);
                    insertOrReplaceCommand.Execute();
                }
            }
        }

        /// <summary>
        /// Both key columns must match. The boolean result reports whether any row was deleted.
        /// </summary>
        public bool DeleteSelectiveSyncSetting(SelectiveSyncSettingDto syncSetting, ITransactionAdapter transaction = null)
        {
            using (var context = this.GetContext(transaction))
            {
                using (IDbCommand command = context.GetCommand(null))
                {
                    command.CommandText = @"DELETE FROM SyncSettings 
                        WHERE ServerPath = @ServerPath AND FileSpacePath = @FileSpacePath;";
                    command.AddParameter("@ServerPath", syncSetting.ServerPath);
                    command.AddParameter("@FileSpacePath", syncSetting.FileSpacePath);
                    return command.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// Read from the configuration on each call rather than cached.
        /// </summary>
        protected override string GetDataFolder()
        {
            return this.configurationProvider.Configuration.DataFolderPath;
        }

        /// <summary>
        /// Builds the version-1 schema inside the patch context: it creates Mappings and imports
        /// the mappings JSON file if it exists, then creates SyncSettings and imports its JSON
        /// file. Each file is deleted only after all its rows are written, so if an insert throws
        /// the file stays on disk.
        /// </summary>
        private static void V1Init(DbContext context, string mappingsJsonFilePath, 
            string syncSettingsJsonFilePath)
        {
            using (IDbCommand command = context.GetCommand(null))
            {
                // LocalPath, ServerPath and FileSpacePath compare case-insensitively through
                // COLLATE NOCASE.
                command.CommandText = @"
                    CREATE TABLE Mappings(
                        LocalPath NVARCHAR(4000) NOT NULL COLLATE NOCASE PRIMARY KEY,
                        ServerPath NVARCHAR(4000) NOT NULL COLLATE NOCASE,
                        FileSpacePath NVARCHAR(4000) NOT NULL COLLATE NOCASE,
                        MappingState INT NOT NULL
                    );";
                command.ExecuteNonQuery();
            }

            // A missing file is not an error; the table is simply left empty.
            if (File.Exists(mappingsJsonFilePath))
            {
                var mappingsDto = JsonDeserialize<List<PersonalizationMappingV1Dto>>(mappingsJsonFilePath);
                foreach (var mappingDto in mappingsDto)
                {
                    // Entries go through the same insert-or-replace command the public methods
                    // use, one command per entry.
                    using (DbInsertOrReplaceCommand command = context.GetInsertOrReplaceCommand("Mappings"))
                    {
                        command
                            .AddColumn("LocalPath", mappingDto.LocalPath)
                            .AddColumn("ServerPath", mappingDto.ServerPath)
                            .AddColumn("FileSpacePath", mappingDto.FileSpacePath)
                            .AddColumn("MappingState", mappingDto.MappingState);
                        command.Execute();
                    }
                }
                // Removing the imported file keeps it from being read again.
                File.Delete(mappingsJsonFilePath);
            }

            using (IDbCommand command = context.GetCommand(null))
            {
                command.CommandText = @"
                    CREATE TABLE SyncSettings(
                        ServerPath NVARCHAR(4000) NOT NULL COLLATE NOCASE,
                        FileSpacePath NVARCHAR(4000) NOT NULL COLLATE NOCASE,
                        IsSyncEnabled BIT NOT NULL,

                        PRIMARY KEY (
                            ServerPath,
                            FileSpacePath
                        )
                    );";
                command.ExecuteNonQuery();
            }

            if (File.Exists(syncSettingsJsonFilePath))
            {
                var syncSettingsDto = JsonDeserialize<List<PersonalizationSyncSettingV1Dto>>(syncSettingsJsonFilePath);
                foreach (PersonalizationSyncSettingV1Dto syncSettingDto in syncSettingsDto)
                {
                    using (DbInsertOrReplaceCommand command = context.GetInsertOrReplaceCommand("SyncSettings"))
                    {
                        command
                            .AddColumn("ServerPath", syncSettingDto.ServerPath)
                            .AddColumn("FileSpacePath", syncSettingDto.FileSpacePath)
                            .AddColumn("IsSyncEnabled", syncSettingDto.IsSyncEnabled);
                        command.Execute();
                    }
                }
                File.Delete(syncSettingsJsonFilePath);
            }
        }

        /// <summary>
        /// Reads the whole file into memory and deserializes it with Json.NET default settings.
        /// </summary>
        private static TObject JsonDeserialize<TObject>(string fileName)
        {
            return JsonConvert.DeserializeObject<TObject>(File.ReadAllText(fileName));
        }

        /// <summary>
        /// Reads the ambient System.Transactions transaction, not the ITransactionAdapter argument,
        /// and returns an empty string when there is none. It only feeds trace messages.
        /// </summary>
        private static string GetTransactionID()
        {
            return Transaction.Current != null
                ? Transaction.Current.TransactionInformation.LocalIdentifier
                : string.Empty;
        }

        /// <summary>
        /// Layout of one entry in the version-1 mappings JSON file, used only by V1Init.
        /// MappingState is read as a string here.
        /// </summary>
        [Serializable]
        public class PersonalizationMappingV1Dto
        {
            public string LocalPath { get; set; }

            public string ServerPath { get; set; }

            public string FileSpacePath { get; set; }

            public string MappingState { get; set; }
        }

        /// <summary>
        /// Layout of one entry in the version-1 sync-settings JSON file, used only by V1Init.
        /// </summary>
        [Serializable]
        public class PersonalizationSyncSettingV1Dto
        {
            public string ServerPath { get; set; }

            public string FileSpacePath { get; set; }

            public bool IsSyncEnabled { get; set; }
        }
    }
}
