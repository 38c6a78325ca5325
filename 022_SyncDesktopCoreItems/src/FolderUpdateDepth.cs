namespace Sync.Desktop.Core.Items
{
	/// <summary>Represents depth of update process during listing folder on server.</summary>
	public enum FolderUpdateDepth
	{
		/// <summary>Walk only thru immediate children, do not check descendants.</summary>
		ImmediateChildren = 0,
		
		/// <summary>Check all descendants deeply.</summary>
		AllDescendants,

		// Other name the callers use
		OneLevel = ImmediateChildren,
		Children = AllDescendants,
		Deep = AllDescendants
	}
}
