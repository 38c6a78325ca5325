/*
 * Keeps the desktop client's local configuration in a SQL table named Configuration that is meant
 * to hold a single row, and rebuilds it as a LocalConfiguration object. SaveConfiguration flattens
 * the client, user and service parts into one row, encrypting the access token with the user name
 * and serializing the service settings and external URLs to text. LoadConfiguration enumerates
 * rows lazily through ReadConfigurationRows and turns the first one back into objects, decrypting
 * the token or password along the way. Single-column getters and setters read or update individual
 * settings. The nested Patches class grows the schema step by step, and Initialize supplies the
 * data folder that GetDataFolder hands to the base repository.
 */
using System.Collections.Generic;
using System.Data;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities;
using Sync.Common.Entities.Identities;
using Sync.Desktop.Core.Common.Cryptography;
using Sync.Desktop.Core.Common.Repository;
using Sync.Desktop.Core.Common.Repository.Impl;

namespace Sync.Desktop.Core.Configuration.Impl.Local {

    /// <summary>
    /// Repository backed by DbRepository; every query here runs against the Configuration table
    /// through a fresh DbContext from GetContext.
    /// </summary>
    public class LocalConfigurationRepository : DbRepository, ILocalConfigurationRepository {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Encrypts and decrypts credential strings, always keyed by the user name stored in the
        /// same row.
        /// </summary>
        private readonly ISymmetricEncryptor encryptor;

        /// <summary>
        /// Set only by Initialize; GetDataFolder returns it, so it is null until Initialize has
        /// been called.
        /// </summary>
        private string dataFolderPath;

        /// <summary>
        /// Registers the fourteen schema patches in version order; each patch relies on columns
        /// created by earlier ones, and ReadConfigurationRows reads columns up to patch 14.
        /// </summary>
        public LocalConfigurationRepository(IDbConnectionFactory dbConnectionFactory, ISymmetricEncryptor encryptor)
            : base(dbConnectionFactory, "Configuration") {

            Guard.NotNull(encryptor, "encryptor");

            this.encryptor = encryptor;

            // Later patches assume earlier columns exist; for example patch 6 copies UserName from
            // patch 1 and patch 5 updates the template columns patch 1 created, so a new schema
            // change takes the next number, 15.
            RegisterPatches(
                new DbRepository.Patch(1, Patches.V1InitDb),
                new DbRepository.Patch(2, Patches.V2AddUserIDColumn),
                new DbRepository.Patch(3, Patches.V3AddFirstRunColumn),
                new DbRepository.Patch(4, Patches.V4AddUrlColumns),
                new DbRepository.Patch(5, Patches.V5ResetUrlTemplates),
                new DbRepository.Patch(6, Patches.V6AddDisplayNameColumn),
                new DbRepository.Patch(7, Patches.V7ClearToken),
                new DbRepository.Patch(8, Patches.V8AddDestSyncFolderPath),
                new DbRepository.Patch(9, Patches.V9AddMoveProcessState),
                new DbRepository.Patch(10, Patches.V10AddNotificationsEnabledColumns),
                new DbRepository.Patch(11, Patches.V11AddSpeedLimitColumns),
                new DbRepository.Patch(12, Patches.V12ServiceConfiguration),
                new DbRepository.Patch(13, Patches.V13TokenInformation),
                new DbRepository.Patch(14, Patches.V14UnifiedLoginExternalUrlsInformation)
            );
        }

        /// <summary>
        /// The path must be neither null nor empty; it is only stored here and used later through
        /// GetDataFolder.
        /// </summary>
        public void Initialize(string dataFolderPath) {
            Guard.NotNullOrEmpty(dataFolderPath, "dataFolderPath");
            this.dataFolderPath = dataFolderPath;
        }

        /// <summary>
        /// Iterator method: nothing runs until enumeration starts, and the context, command and
        /// reader stay open until the loop finishes or the enumerator is disposed.
        /// </summary>
        public IEnumerable<ConfigurationRow> ReadConfigurationRows() {
            using (DbContext context = GetContext()) {
                using (IDbCommand command = context.GetCommand("SELECT * FROM Configuration")) {
                    using (var reader = new DataReaderWrapper(command.ExecuteReader())) {
                        while (reader.Read()) {
                            // Maps every column to a ConfigurationRow without conversion;
                            // decryption and deserialization happen later in the Load helpers.
                            var row = new ConfigurationRow {
                                IsFirstRun = reader.GetValue<bool>("IsFirstRun"),
                                SyncFolder = reader.GetValue<string>("SyncFolder"),
                                DestSyncFolder = reader.GetValue<string>("DestSyncFolder"),
                                RemapState = reader.GetValue<int>("RemapState"),
                                ClientId = reader.GetValue<System.Guid>("ClientID"),
                                AreNotificationsEnabled = reader.GetValue<bool>("AreNotificationsEnabled"),
                                AreProductTipsEnabled = reader.GetValue<bool>("AreProductTipsEnabled"),
                                UploadSpeedLimit = reader.GetValue<int>("UploadSpeedLimit"),
                                DownloadSpeedLimit = reader.GetValue<int>("DownloadSpeedLimit"),
                                UserId = reader.GetValue<string>("UserID"),
                                UserName = reader.GetValue<string>("UserName"),
                                DisplayName = reader.GetValue<string>("DisplayName"),
                                Password = reader.GetValue<string>("Password"),
                                Token = reader.GetValue<string>("Token"),
                                TokenObtainedAt = reader.GetValue<long?>("TokenObtainedAt"),
                                TokenExpiresIn = reader.GetValue<int?>("TokenExpiresIn"),
                                ServiceConfiguration = reader.GetValue<string>("ServiceConfiguration"),
                                UnifiedLoginExternalUrls = reader.GetValue<string>("UnifiedLoginExternalUrls")
                            };
                                
                            // Yielding inside the using blocks keeps the reader open between rows,
                            // so callers must dispose the enumerator to release the connection.
                            yield return row;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the table is empty; otherwise builds the configuration from the first
        /// row only.
        /// </summary>
        public LocalConfiguration LoadConfiguration(ClientConfiguration defaultClientConfiguration) {
            Guard.NotNull(defaultClientConfiguration, "defaultClientConfiguration");

            LocalConfiguration configuration = null;

            // The explicit enumerator with using lets the method stop after at most two rows and
            // still dispose the open reader and context.
            using (IEnumerator<ConfigurationRow> rowsIterator = ReadConfigurationRows().GetEnumerator()) {
                if (rowsIterator.MoveNext()) {
                    var row = rowsIterator.Current;

                    configuration = new LocalConfiguration(
                        clientConfiguration: LoadClientConfiguration(row, defaultClientConfiguration),
                        userConfiguration: LoadUserConfiguration(row),
                        serviceConfiguration: LoadServiceConfiguration(row)
                    );

                    // A second row is only logged as an error; the first row still wins and is
                    // returned.
                    if (rowsIterator.MoveNext()) {
                        Logger.Error("Multiple local configurations found.");
                    }
                } else {
                    Logger.Debug("No local configuration found");
                }
            }

            return configuration;
        }

        /// <summary>
        /// Replaces whatever is stored with exactly one row built from the configuration; the
        /// delete and the insert share one transaction.
        /// </summary>
        public void SaveConfiguration(LocalConfiguration configuration) {
            Guard.NotNull(configuration, "configuration");

            using (DbContext context = GetContext()) {
                using (IDbTransaction transaction = context.BeginTransaction()) {

                    // Clearing the table first keeps it at a single row, so the update methods
                    // below, which have no WHERE clause, affect only this configuration.
                    using (IDbCommand command = context.GetCommand("DELETE FROM Configuration")) {
                        command.ExecuteNonQuery();
                    }

                    var userConfiguration = configuration.UserConfiguration;
                    var clientConfiguration = configuration.ClientConfiguration;
                    var serviceConfiguration = configuration.ServiceConfiguration;
                    // The user credentials must be TokenCredentials; the cast throws
                    // InvalidCastException for any other type, before anything is inserted.
                    var token = ((TokenCredentials)userConfiguration.Credentials).Token;

                    using (DbInsertOrReplaceCommand command = context.GetInsertOrReplaceCommand("Configuration", false)) {

                        // The user name is passed as the second argument here and again to Decrypt
                        // in LoadCredenitals, so a token can only be read back under the same user
                        // name.
                        var encryptedToken = encryptor.Encrypt(token.Token, userConfiguration.UserName);
                        // Stores the instant as UTC ticks, which LoadCredenitals turns back into a
                        // UTC DateTime; a missing ObtainedAt gives a NULL column.
                        var tokenObtainedAt = token.ObtainedAt?.UtcTicks;
                        // Whole seconds only: an ExpiresIn of 3599.9 seconds becomes 3599 through
                        // the int cast, and a missing value stays null.
                        var tokenExpiresIn = (int?)token.ExpiresIn?.TotalSeconds;

                        command
                            .AddColumn("UserID", userConfiguration.UserID)
                            .AddColumn("UserName", userConfiguration.UserName)
                            .AddColumn("Token", encryptedToken)
                            .AddColumn("TokenObtainedAt", tokenObtainedAt)
                            .AddColumn("TokenExpiresIn", tokenExpiresIn)
                            .AddColumn("Token", encryptedToken)
                            .AddColumn("Password", null)
                            .AddColumn("DisplayName", userConfiguration.DisplayName)
                            .AddColumn("ClientID", clientConfiguration.ClientID)
                            .AddColumn("SyncFolder", clientConfiguration.SyncFolderPath)
                            .AddColumn("IsFirstRun", clientConfiguration.IsFirstRun)
                            .AddColumn("DestSyncFolder", clientConfiguration.RemapSyncFolderPath)
                            .AddColumn("RemapState", clientConfiguration.RemapMoveState)
                            .AddColumn("AreNotificationsEnabled", clientConfiguration.AreNotificationsEnabled)
                            .AddColumn("AreProductTipsEnabled", clientConfiguration.AreProductTipsEnabled)
                            .AddColumn("UploadSpeedLimit", clientConfiguration.SpeedLimits.UploadLimit)
                            .AddColumn("DownloadSpeedLimit", clientConfiguration.SpeedLimits.DownloadLimit)
                            .AddColumn("ServiceConfiguration",
                                LocalConfigurationSerializer.SerializeServiceConfiguration(serviceConfiguration))
                            .AddColumn("UnifiedLoginExternalUrls",
                                LocalConfigurationSerializer.SerializeUnifiedLoginExternalUrls(userConfiguration.UnifiedLoginExternalUrls))
                            .Execute();
                    }

                    // Commit comes last, so an exception in the delete, cast, encryption or insert
                    // leaves the transaction uncommitted.
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Reads RemapState and returns 0 when the table is empty or the value is not an integer.
        /// For example, a NULL column comes back as DBNull, whose ToString is an empty string, so
        /// TryParse fails and the method returns 0.
        /// </summary>
        public int GetRemapState() {
            using (DbContext context = GetContext()) {
                using (IDbCommand command = context.GetCommand("SELECT RemapState FROM Configuration")) {
                    var remapState = command.ExecuteScalar();

                    int row;
                    // ExecuteScalar returns null only when there is no row; a NULL column arrives
                    // as DBNull and is caught by the TryParse branch instead.
                    if( remapState == null || !int.TryParse( remapState.ToString(), out row ) ) {
                        return 0;
                    }

                    return row;
                }
            }
        }

        /// <summary>
        /// Without a WHERE clause the update touches every row; when the table is empty it changes
        /// nothing and raises no error.
        /// </summary>
        public void SaveRemapState(int state) {
            using (DbContext context = GetContext()) {
                using (IDbCommand command = context.GetCommand("UPDATE Configuration SET RemapState = @RemapState")) {
                    command.AddParameter("RemapState", state);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Accepts null, which clears the pending destination; ApplyDestFolder relies on this
        /// column.
        /// </summary>
        public void SaveDestSyncFolder(string destSyncFolder) {
            using (DbContext context = GetContext()) {
                using (IDbCommand command = context.GetCommand("UPDATE Configuration SET DestSyncFolder = @DestSyncFolder")) {
                    command.AddParameter("DestSyncFolder", destSyncFolder);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Unlike SaveDestSyncFolder, this rejects a null or empty path before opening a context.
        /// </summary>
        public void SaveSyncFolder(string syncFolder) {
            Guard.NotNullOrEmpty(syncFolder, "syncFolder");

            using (DbContext context = GetContext()) {
                using (IDbCommand command = context.GetCommand("UPDATE Configuration SET SyncFolder = @SyncFolder")) {
                    command.AddParameter("SyncFolder", syncFolder);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Like the other setters, it writes the flag to all rows and does nothing when no
        /// configuration row exists.
        /// </summary>
        public void UpdateNotificationsEnabled(bool notificationsAreEnabled) {
            using (DbContext context = GetContext()) {
                using (IDbCommand command = context.GetCommand("UPDATE Configuration SET AreNotificationsEnabled = @AreNotificationsEnabled")) {
                    command.AddParameter("AreNotificationsEnabled", notificationsAreEnabled);
                    command.ExecuteNonQuery();
                }
            }
        }

        public void UpdateAreProductTipsEnabled(bool areProductTipsEnabled) {
            using (DbContext context = GetContext()) {
                using (IDbCommand command = context.GetCommand("UPDATE Configuration SET AreProductTipsEnabled = @AreProductTipsEnabled")) {
                    command.AddParameter("AreProductTipsEnabled", areProductTipsEnabled);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns null only when the table is empty; a NULL column yields an empty string, because
        /// DBNull.ToString returns String.Empty.
        /// </summary>
        public string GetDestSyncFolder() {
            using (DbContext context = GetContext()) {
                using (IDbCommand command = context.GetCommand("SELECT DestSyncFolder FROM Configuration")) {
                    var destSyncFolder = command.ExecuteScalar();

                    return destSyncFolder == null ? null : destSyncFolder.ToString();
                }
            }
        }

        /// <summary>
        /// Same null and empty-string rules as GetDestSyncFolder, applied to the SyncFolder column.
        /// </summary>
        public string GetSyncFolder() {
            using (DbContext context = GetContext()) {
                using (IDbCommand command = context.GetCommand("SELECT SyncFolder FROM Configuration")) {
                    var remapState = command.ExecuteScalar();

                    return remapState == null ? null : remapState.ToString();
                }
            }
        }

        /// <summary>
        /// Removes every stored row, after which LoadConfiguration returns null and GetRemapState
        /// returns 0.
        /// </summary>
        public void DropLocalConfiguration() {
            using (DbContext context = GetContext()) {
                using (IDbCommand command = context.GetCommand("Delete FROM Configuration")) {
                    command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Promotes the pending destination folder to the active sync folder and clears the pending
        /// value.
        /// </summary>
        public void ApplyDestFolder() {
            using (DbContext context = GetContext()) {
                // SQL evaluates both right-hand sides with the old row values, so SyncFolder
                // receives the previous DestSyncFolder before that column is nulled.
                using (IDbCommand command = context.GetCommand("UPDATE Configuration SET SyncFolder = DestSyncFolder, DestSyncFolder = NULL ")) {
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Supplies the folder stored by Initialize to the base repository.
        /// </summary>
        protected override string GetDataFolder() {
            return dataFolderPath;
        }

        /// <summary>
        /// The data folder path is not stored in the table, so it always comes from the supplied
        /// defaults; every other value comes from the row.
        /// </summary>
        static ClientConfiguration LoadClientConfiguration(ConfigurationRow row, ClientConfiguration defaultConfiguration) {
            return new ClientConfiguration(
                isFirstRun: row.IsFirstRun,
                dataFolderPath: defaultConfiguration.DataFolderPath,
                syncFolderPath: row.SyncFolder,
                remapSyncFolderPath: row.DestSyncFolder,
                remapMoveState: row.RemapState,
                clientID: row.ClientId,
                areNotificationsEnabled: row.AreNotificationsEnabled,
                areProductTipsEnabled: row.AreProductTipsEnabled,
                speedLimits: new SpeedLimits(row.UploadSpeedLimit, row.DownloadSpeedLimit)
            );
        }

        /// <summary>
        /// A NULL ServiceConfiguration column, as in rows written before patch 12 added it, gives a
        /// null service configuration instead of a deserialization call.
        /// </summary>
        ServiceConfiguration LoadServiceConfiguration(ConfigurationRow row) {
            var serviceConfiguration = row.ServiceConfiguration;

            if (serviceConfiguration != null) {
                return LocalConfigurationSerializer.DeserializeServiceConfiguration(serviceConfiguration);
            }
            return null;
        }

        /// <summary>
        /// Same null pass-through as LoadServiceConfiguration, for the column added by patch 14.
        /// </summary>
        UnifiedLoginExternalUrls LoadUnifiedLoginExternalUrls(ConfigurationRow row) {
            var unifiedLoginExternalUrls = row.UnifiedLoginExternalUrls;

            if (unifiedLoginExternalUrls != null) {
                return LocalConfigurationSerializer.DeserializeUnifiedLoginExternalUrls(unifiedLoginExternalUrls);
            }
            return null;
        }

        /// <summary>
        /// The UserID column must hold a Guid string; Guid.Parse throws on null or malformed text,
        /// and LoadConfiguration passes that exception on.
        /// </summary>
        UserConfiguration LoadUserConfiguration(ConfigurationRow row) {
            return new UserConfiguration(
                userID: new GuidIdentity(System.Guid.Parse(row.UserId)),
                userName: row.UserName,
                credentials: LoadCredenitals(row),
                displayName: row.DisplayName,
                unifiedLoginExternalUrls: LoadUnifiedLoginExternalUrls(row)
                
            );
        }

        /// <summary>
        /// Chooses the credential type from the Token column: a non-null token gives
        /// TokenCredentials, otherwise the stored password is decrypted into PasswordCredentials.
        /// </summary>
        Credentials LoadCredenitals(ConfigurationRow row) {
            string userName = row.UserName;
            string token = row.Token;

            if (token != null) {
                var decryptedToken = SafeDecryptToken(token, userName);

                var obtainedAt = row.TokenObtainedAt;
                var expiresIn = row.TokenExpiresIn;

                AccessToken accesToken;

                // Timing is restored only when both columns are present; rows saved before patch
                // 13 added them give a token without an obtained time or lifetime.
                if (obtainedAt != null && expiresIn != null) {
                    // Reverses SaveConfiguration: ticks become a UTC DateTime and whole seconds a
                    // TimeSpan, so 3600 becomes one hour.
                    accesToken = new AccessToken(decryptedToken, obtainedAt: new System.DateTime(obtainedAt.Value, System.DateTimeKind.Utc), expiresIn: System.TimeSpan.FromSeconds(expiresIn.Value));
                } else {
                    accesToken = new AccessToken(decryptedToken);
                }

                return new TokenCredentials(accesToken);									
            } 

            // This branch runs when Token is NULL, for example after patch 7 cleared every stored
            // token.
            string password = row.Password;
            return new PasswordCredentials(userName, encryptor.Decrypt(password, userName)); 
        }

        /// <summary>
        /// Any decryption failure, such as a token encrypted under a different user name, is logged
        /// at debug level and turns into an empty token, so loading continues.
        /// </summary>
        string SafeDecryptToken(string encryptedToken, string userName) {
            try {
                return encryptor.Decrypt(encryptedToken, userName);
            } catch (System.Exception ex) {
                Logger.Debug(ex, "Unable to decrypt token");
                return string.Empty;
            }
        }

        /// <summary>
        /// Schema migrations, one per version; each runs a single command whose text may hold
        /// several statements separated by semicolons.
        /// </summary>
        static class Patches {
            /// <summary>
            /// Creates the base table; the three UrlTemplate columns made here are cleared by patch
            /// 5 and are not read by ReadConfigurationRows.
            /// </summary>
            public static void V1InitDb(DbContext context) {
                using (IDbCommand command = context.GetCommand()) {
                    command.CommandText =
                        @"
                        CREATE TABLE Configuration(
                        UserName NVARCHAR(255) NULL, 
                        Password NVARCHAR(1024) NULL, 
                        ClientID UNIQUEIDENTIFIER NULL, 
                        SyncFolder NVARCHAR(1024) NULL, 
                        Token NVARCHAR(2048) NULL, 
                        BrowseFolderUrlTemplate NVARCHAR(1024) NULL, 
                        ShareFolderUrlTemplate NVARCHAR(1024) NULL, 
                        SendLinkUrlTemplate NVARCHAR(1024) NULL)";
                    command.ExecuteNonQuery();
                }
            }

            public static void V2AddUserIDColumn(DbContext context) {
                using (IDbCommand command = context.GetCommand()) {
                    command.CommandText =
                        @"ALTER TABLE Configuration ADD COLUMN UserID NVARCHAR(128) NULL";
                    command.ExecuteNonQuery();
                }
            }

            /// <summary>
            /// DEFAULT(1) means rows that already exist, and inserts that omit the column, start
            /// with IsFirstRun set to true.
            /// </summary>
            public static void V3AddFirstRunColumn(DbContext context) {
                using (IDbCommand command = context.GetCommand()) {
                    command.CommandText =
                        @"ALTER TABLE Configuration ADD COLUMN IsFirstRun BIT DEFAULT(1)";
                    command.ExecuteNonQuery();
                }
            }

            public static void V4AddUrlColumns(DbContext context) {
                using (IDbCommand command = context.GetCommand()) {
                    command.CommandText =
                        @"
                        ALTER TABLE Configuration ADD COLUMN FeedbackUrl NVARCHAR(1024) NULL; 
                        ALTER TABLE Configuration ADD COLUMN StorageServiceUrl NVARCHAR(1024) NULL; ";
                    command.ExecuteNonQuery();
                }
            }

            /// <summary>
            /// Nulls the template columns from patch 1 in every row; it changes values only, not
            /// the schema.
            /// </summary>
            public static void V5ResetUrlTemplates(DbContext context) {
                using (IDbCommand command = context.GetCommand()) {
                    command.CommandText =
                        @"
                        UPDATE Configuration SET BrowseFolderUrlTemplate = NULL; 
                        UPDATE Configuration SET ShareFolderUrlTemplate = NULL; 
                        UPDATE Configuration SET SendLinkUrlTemplate = NULL";
                    command.ExecuteNonQuery();
                }
            }

            /// <summary>
            /// Backfills DisplayName from UserName, so existing rows show a name instead of NULL.
            /// </summary>
            public static void V6AddDisplayNameColumn(DbContext context) {
                using (IDbCommand command = context.GetCommand()) {
                    command.CommandText =
                        @"
                        ALTER TABLE Configuration ADD COLUMN DisplayName NVARCHAR(1024) NULL; 
                        UPDATE Configuration SET DisplayName = UserName";
                    command.ExecuteNonQuery();
                }
            }

            /// <summary>
            /// Clearing every token makes LoadCredenitals take the password branch for rows created
            /// before this patch.
            /// </summary>
            public static void V7ClearToken(DbContext context) {
                using (IDbCommand command = context.GetCommand()) {
                    command.CommandText =
                        @"UPDATE Configuration SET Token = NULL";
                    command.ExecuteNonQuery();
                }
            }

            public static void V8AddDestSyncFolderPath(DbContext context) {
                using (IDbCommand command = context.GetCommand()) {
                    command.CommandText =
                        @"
                        ALTER TABLE Configuration ADD COLUMN DestSyncFolder NVARCHAR(1024) NULL";
                    command.ExecuteNonQuery();
                }
            }

            /// <summary>
            /// The column is nullable with no default, so older rows read as NULL, which
            /// GetRemapState reports as 0.
            /// </summary>
            public static void V9AddMoveProcessState(DbContext context) {
                using (IDbCommand command = context.GetCommand()) {
                    command.CommandText =
                        @"
                        ALTER TABLE Configuration ADD COLUMN RemapState int NULL";
                    command.ExecuteNonQuery();
                }
            }

            /// <summary>
            /// Both flags default to 1, so existing users keep notifications and product tips
            /// switched on.
            /// </summary>
            public static void V10AddNotificationsEnabledColumns(DbContext context) {
                using (IDbCommand command = context.GetCommand()) {
                    command.CommandText =
                        @"
                        ALTER TABLE Configuration ADD COLUMN AreNotificationsEnabled BIT DEFAULT(1); 
                        ALTER TABLE Configuration ADD COLUMN AreProductTipsEnabled BIT DEFAULT(1)";
                    command.ExecuteNonQuery();
                }
            }

            /// <summary>
            /// Both limits default to 0 for existing rows; SaveConfiguration writes them from
            /// SpeedLimits.
            /// </summary>
            public static void V11AddSpeedLimitColumns(DbContext context) {
                using (IDbCommand command = context.GetCommand()) {
                    command.CommandText =
                        @"
                        ALTER TABLE Configuration ADD COLUMN UploadSpeedLimit int DEFAULT(0); 
                        ALTER TABLE Configuration ADD COLUMN DownloadSpeedLimit int DEFAULT(0)";
                    command.ExecuteNonQuery();
                }
            }

            /// <summary>
            /// Free-text column holding the serialized service configuration, which
            /// LoadServiceConfiguration deserializes when it is not NULL.
            /// </summary>
            public static void V12ServiceConfiguration(DbContext context) {
                using (IDbCommand command = context.GetCommand()) {
                    command.CommandText =
                        @"
                        ALTER TABLE Configuration ADD COLUMN ServiceConfiguration NTEXT NULL;";
                    command.ExecuteNonQuery();
                }
            }

            /// <summary>
            /// TokenObtainedAt holds UTC ticks and TokenExpiresIn whole seconds, matching the
            /// conversions in SaveConfiguration and LoadCredenitals.
            /// </summary>
            public static void V13TokenInformation(DbContext context) {
                using (IDbCommand command = context.GetCommand()) {
                    command.CommandText =
                        @"
                        ALTER TABLE Configuration ADD COLUMN TokenObtainedAt BIGINT NULL;
                        ALTER TABLE Configuration ADD COLUMN TokenExpiresIn INT NULL;";
                    command.ExecuteNonQuery();
                }
            }

            /// <summary>
            /// Free-text column for the serialized external URLs; rows from before this patch read
            /// as NULL and load as null URLs.
            /// </summary>
            public static void V14UnifiedLoginExternalUrlsInformation(DbContext context) {
                using (var command = context.GetCommand()) {
                    command.CommandText =
                        @"
                        ALTER TABLE Configuration ADD COLUMN UnifiedLoginExternalUrls NTEXT NULL;";
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
