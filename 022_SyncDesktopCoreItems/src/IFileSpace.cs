namespace Sync.Desktop.Core.Items
{
	/// <summary>Represents a file space which can be shared with other users or the public.</summary>
	public interface IFileSpace : IFolder
	{
		/// <summary>Gets the version of this file space on the server.</summary>
		long? ServerRevision { get; }

		/// <summary>Gets whether this file space has a <see cref="ServerRevision"/> value.</summary>
		/// <remarks>Implemented as a separate property because it has to be possible to set <see cref="ServerRevision"/> to null.</remarks>
		bool HasServerRevision { get; }
	}
}
