/*
 * ResetClient and WipeClient are aliases with the same values as Reset and Wipe.
 */
namespace Sync.Common.Entities.Events.ClientCommands
{
  public enum CommandType
  {
    Unknown,
    Reset,
    Reindex,
    Wipe,
    CreateDiagnosticReport,
    DeleteEvents,
    ReuploadFile,
    ReapplyAdminPolicy,
    ResetClient = Reset,
    WipeClient = Wipe,
  }
}
