namespace Sync.Desktop.Core.Diagnostics.SelfDiagnostic
{
	/// <summary>
	/// What the handlers of one scan share.
	/// </summary>
	public interface ISelfDiagnosticContext
	{
	}
}
