namespace Sync.Desktop.Core.Items
{
	public enum FileMetadataCompareMode
	{
		/// <summary>Compare all values excluding ids, names and tokens (default).</summary>
		AllFields = 0,
		
		/// <summary>Compare only those values that can affect the data transferred when downloading file.</summary>
		ContentModificationRelatedOnly,

		/// <summary>Compare only what the file system tells of the data without reading it: the last write time and the size.</summary>
		DataVersion
	}
}
