namespace Sync.Desktop.Core.Items
{
	public enum FileMetadataCompareMode
	{
		/// <summary>Compare all values excluding ids, names and tokens (default).</summary>
		AllFields = 0,
		
		/// <summary>Compare only those values that can affect the data transferred when downloading file.</summary>
		ContentModificationRelatedOnly,

		/// <summary>Compare only the size and the hash: the version of the data itself.</summary>
		DataVersion
	}
}
