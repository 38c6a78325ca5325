using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Diagnostics.SelfDiagnostic
{
	/// <summary>
	/// Names the scope (application, current user...) a known issue belongs to; compared by name.
	/// </summary>
	public sealed class SelfDiagnosticScope
	{
		public SelfDiagnosticScope(string name)
		{
			Guard.NotNullOrEmpty(name, "name");

			Name = name;
		}

		public string Name { get; private set; }

		public override bool Equals(object obj)
		{
			var other = obj as SelfDiagnosticScope;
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
