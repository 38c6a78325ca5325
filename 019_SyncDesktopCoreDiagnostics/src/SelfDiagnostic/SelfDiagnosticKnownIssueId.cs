using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Diagnostics.SelfDiagnostic
{
	/// <summary>
	/// Names a known issue that the self diagnostic can scan for; compared by name.
	/// </summary>
	public sealed class SelfDiagnosticKnownIssueId
	{
		public SelfDiagnosticKnownIssueId(string name)
		{
			Guard.NotNullOrEmpty(name, "name");

			Name = name;
		}

		public string Name { get; private set; }

		public override bool Equals(object obj)
		{
			var other = obj as SelfDiagnosticKnownIssueId;
			return other != null && other.Name == Name;
		}

		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
