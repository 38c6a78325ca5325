namespace Sync.Common.Entities.Policies.Rules
{
  public enum WeblinkLevel
  {
    Read,
    Write,
    Preview,
    WriteOnly
  }
}
