/*
 * Creates the first Items table and its indexes in one command. ServerPath and LocalPath compare
 * case-insensitively.
 */
namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Schema
{
    public class SchemaUpdate1 : SchemaUpdate
    {
        protected override void DoExecute()
        {
            using (var command = this.Context.GetCommand())
            {
                // The table constraint allows one row per ServerPath and Type pair. ILocalPath
                // also includes ExistsLocally, so two rows with the same LocalPath and Type can
                // both exist when one has ExistsLocally 0 and the other 1. A third such row fails.
                // Because of NOCASE, C:\A and c:\a count as the same path.
                command.CommandText =
                    @"
                    CREATE TABLE Items(
                    ID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY, 
                    ServerPath NVARCHAR(4000) NOT NULL COLLATE NOCASE, 
                    ServerPathLevel INT NOT NULL, 
                    LocalPath NVARCHAR(4000) NOT NULL COLLATE NOCASE, 
                    Type TINYINT NOT NULL, 
                    IsSynced BIT NOT NULL, 
                    WasSynced BIT NOT NULL, 
                    AreDescendantsSynced BIT NOT NULL, 
                    LastSyncedVersionHash VARCHAR(128) NULL, 
                    ConflictFileHash VARCHAR(128) NULL, 
                    ExistsOnServer BIT NOT NULL DEFAULT(0), 
                    ExistsLocally BIT NOT NULL DEFAULT(0),
                    Constraint UniqueItemInContainer UNIQUE (ServerPath,Type)); 
                    CREATE UNIQUE INDEX ILocalPath ON Items(LocalPath COLLATE NOCASE,Type,ExistsLocally);
                    CREATE INDEX IServerPathLevel ON Items(ServerPathLevel);";

                command.ExecuteNonQuery();
            }
        }
    }
}
