/*
 * Persists SpoolFileInfo entries as rows of the SpoolFiles table, keyed by FileID, through the
 * DbRepository base and its contexts and commands. The constructor registers four schema patches
 * numbered 1 to 4. Patches 2 to 4 each drop and recreate the table, so rows written under an older
 * layout do not survive them. GetAll reads every row back and rebuilds each entry through a
 * SpoolFileInfoFactory. Save writes a whole entry, while Delete and UpdateCryptoTransformState
 * change a single row by FileID. GetDataFolder gives the base the folder taken from configuration.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common.Repository;
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Configuration;
using Sync.Common.Entities;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Engine.Impl.Spooling.Impl
{
    public class SpoolFileInfoRepository : DbRepository, ISpoolFileInfoRepository
    {
        /// <summary>
        /// Kept for GetDataFolder, its only reader in this class.
        /// </summary>
        protected readonly IConfigurationManager ConfigurationManager;

        public SpoolFileInfoRepository(IDbConnectionFactory dbConnectionFactory, IConfigurationManager configurationManager) : 
            base(dbConnectionFactory, "SpoolFiles")
        {
            Guard.NotNull(configurationManager, "configurationManager");

            ConfigurationManager = configurationManager;
            // Each Patch pairs a version number with the method that brings the table to that
            // layout. CreateV1 makes the first layout, and MigrateToV2 through MigrateToV4 replace
            // it in turn.
            RegisterPatches(new Patch(1, CreateV1), new Patch(2, MigrateToV2), new Patch(3, MigrateToV3), new Patch(4, MigrateToV4));
        }
        
        /// <summary>
        /// This is an iterator, so nothing runs until enumeration starts, not even the factory
        /// check. The context, command and reader stay open until enumeration ends or the
        /// enumerator is disposed.
        /// </summary>
        public IEnumerable<SpoolFileInfo> GetAll(SpoolFileInfoFactory factory)
        {
            Guard.NotNull(factory, "factory");

            using (var context = GetContext())
            using (var command = context.GetCommand("SELECT * FROM SpoolFiles"))
            using (var reader = new DataReaderWrapper(command.ExecuteReader()))
            {
                while (reader.Read())
                {
                    // Rebuilds each row column by column: the stored integer is cast back to
                    // FileTransferType, and ContainingMapping becomes the spool storage path.
                    yield return factory.Create(reader.GetValue<Guid>("FileID"),
                                                (FileTransferType)reader.GetValue<int>("TransferType"),
                                                FileHash.CreateFromString(reader.GetValue<string>("SourceHash")),
                                                reader.GetValue<string>("EncryptedFileTransferState"),
                                                LocalPath.Create(reader.GetValue<string>("ContainingMapping")));
                }
            }
        }

        public void Save(SpoolFileInfo spoolFileInfo, ITransactionAdapter transaction = null)
        {
            Guard.NotNull(spoolFileInfo, "spoolFileInfo");

            using (var context = GetContext(transaction))
            using (var command = context.GetInsertOrReplaceCommand("SpoolFiles"))
            {

                // With no crypto state, the EncryptedFileTransferState column is left out of the
                // command and is not written; the V4 layout allows NULL there.
                if (string.IsNullOrEmpty(spoolFileInfo.EncryptedFileTransferState))
                {
                    command
                        .AddColumn("FileID", spoolFileInfo.FileID)
                        .AddColumn("TransferType", spoolFileInfo.TransferType)
                        .AddColumn("SourceHash", spoolFileInfo.SourceHash)
                        .AddColumn("ContainingMapping", spoolFileInfo.SpoolStoragePath)
                        .Execute();
                }
                else
                {
                    command
                        .AddColumn("FileID", spoolFileInfo.FileID)
                        .AddColumn("TransferType", spoolFileInfo.TransferType)
                        .AddColumn("SourceHash", spoolFileInfo.SourceHash)
                        .AddColumn("EncryptedFileTransferState", spoolFileInfo.EncryptedFileTransferState)
                        .AddColumn("ContainingMapping", spoolFileInfo.SpoolStoragePath)
                        .Execute();
                }
            }
        }

        /// <summary>
        /// A FileID that has no row matches nothing, so the delete affects no rows and raises no
        /// error here.
        /// </summary>
        public void Delete(Guid fileID, ITransactionAdapter transaction = null)
        {
            using (var context = GetContext(transaction))
            using (var command = context.GetCommand("DELETE FROM SpoolFiles WHERE FileID=@FileID"))
            {
                command.AddParameter("@FileID", fileID).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Changes only the stored crypto state of the row with this FileID and keeps its other
        /// columns; an unknown FileID updates no row.
        /// </summary>
        public void UpdateCryptoTransformState(Guid fileID, string newCryptoTransformState,
                                               ITransactionAdapter transaction = null)
        {
            using (var context = GetContext(transaction))
            using (var command = context.GetCommand())
            {
                command.CommandText = @"UPDATE SpoolFiles
                          SET 
                          EncryptedFileTransferState = @State
                          WHERE FileID = @FileID";
                command.AddParameter("State", newCryptoTransformState);
                command.AddParameter("FileID", fileID);
                command.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Supplies the per-user application data folder from configuration when the base class
        /// asks for its data folder.
        /// </summary>
        protected override String GetDataFolder()
        {
            return ConfigurationManager.AppDataUserDataFolderPath;
        }
        
        /// <summary>
        /// First layout, keyed case-insensitively by server path; no method in this class reads or
        /// writes these columns.
        /// </summary>
        private static void CreateV1(DbContext context)
        {
            using (var command = context.GetCommand())
            {
                command.CommandText = @"
                    CREATE TABLE SpoolFiles(
                    FileServerPath NVARCHAR(4000) NOT NULL PRIMARY KEY COLLATE NOCASE, 
                    SpoolFileLocalPath NVARCHAR(4000) NOT NULL COLLATE NOCASE, 
                    FileLocalPath NVARCHAR(4000) NOT NULL COLLATE NOCASE, 
                    FileHash VARCHAR(128) NULL, 
                    TransferType TYNYINT NOT NULL)";
                command.ExecuteNonQuery();
            }
        }

        private static void MigrateToV2(DbContext context)
        {
            // The migration carries no data across, so every V1 row is discarded here.
            using (var command = context.GetCommand("DROP TABLE SpoolFiles"))
            {
                command.ExecuteNonQuery();
            }

            using (var command = context.GetCommand())
            {
                // FileID replaces the server path as primary key, and SourceHash, unlike the old
                // nullable FileHash column, is NOT NULL.
                command.CommandText = @"
                    CREATE TABLE SpoolFiles(
                    FileID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY, 
                    TransferType TYNYINT NOT NULL, 
                    SourceHash VARCHAR(128) NOT NULL)";
                command.ExecuteNonQuery();
            }
        }

        private void MigrateToV3(DbContext context)
        {
            using (var command = context.GetCommand("DROP TABLE SpoolFiles"))
            {
                command.ExecuteNonQuery();
            }

            using (var command = context.GetCommand())
            {
                // Same as V2 plus a nullable EncryptedFileTransferState column; the existing rows
                // were dropped just before.
                command.CommandText = @"
                    CREATE TABLE SpoolFiles(
                    FileID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY, 
                    TransferType TYNYINT NOT NULL, 
                    SourceHash VARCHAR(128) NOT NULL,
                    EncryptedFileTransferState VARCHAR(255))";
                command.ExecuteNonQuery();
            }
        }


        private void MigrateToV4(DbContext context)
        {
            using (var command = context.GetCommand("DROP TABLE SpoolFiles"))
            {
                command.ExecuteNonQuery();
            }

            using (var command = context.GetCommand())
            {
                // Adds ContainingMapping, NOT NULL and case-insensitive, which Save fills from
                // SpoolStoragePath and GetAll reads back as the storage path.
                command.CommandText = @"
                    CREATE TABLE SpoolFiles(
                    FileID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY, 
                    TransferType TYNYINT NOT NULL, 
                    SourceHash VARCHAR(128) NOT NULL,
                    EncryptedFileTransferState VARCHAR(255),
                    ContainingMapping NVARCHAR(4000) NOT NULL COLLATE NOCASE)";
                command.ExecuteNonQuery();
            }
        }
    }
}
