using System.Collections.Generic;

namespace Sync.Desktop.Core.Items.Dto
{
	/// <summary>Base class for <see cref="IFile"/>'s and <see cref="IFolder"/>'s specific DTO classes.</summary>
    public abstract class ItemDto<TVersion, TMetadata> : ItemDto
		where TVersion : ItemVersionDto<TMetadata>
		where TMetadata : FileSystemEntryMetadata
    {
		/// <summary>Represents item's known server version. May be <c>null</c>.</summary>
		public TVersion ServerVersion { get; set; }
		
		/// <summary>Represents item's known local version.</summary>
        public TVersion LocalVersion { get; set; }

		protected ItemDto() { }

		/// <summary>Represents item's known server version abstracted thru <see cref="IItemVersionDto"/> interface.</summary>
		public override IItemVersionDto ServerVersionBase { get { return ServerVersion; } }
		
		/// <summary>Represents item's known local version abstracted thru <see cref="IItemVersionDto"/> interface.</summary>
		public override IItemVersionDto LocalVersionBase { get { return LocalVersion; } }

		/// <summary>Indicates whether global objects are equal.</summary>
		/// <param name="left">First object.</param>
		/// <param name="right">Second object.</param>
		/// <returns>Whether two objects are equal or not.</returns>
		public static bool operator ==(ItemDto<TVersion, TMetadata> left, ItemDto<TVersion, TMetadata> right)
		{
			return Equals(left, right);
		}

		/// <summary>Indicates whether global objects are not equal.</summary>
		/// <param name="left">First object.</param>
		/// <param name="right">Second object.</param>
		/// <returns>Whether two objects are equal or not.</returns>
		public static bool operator !=(ItemDto<TVersion, TMetadata> left, ItemDto<TVersion, TMetadata> right)
		{
			return !Equals(left, right);
		}
		
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			if (obj.GetType() != GetType())
			{
				return false;
			}
			return Equals((ItemDto<TVersion, TMetadata>)obj);
		}
		
		public override int GetHashCode()
		{
			unchecked
			{
				const int m = 397;
				int hashCode = base.GetHashCode();
				hashCode = (hashCode * m) ^ EqualityComparer<TVersion>.Default.GetHashCode(ServerVersion);
				hashCode = (hashCode * m) ^ EqualityComparer<TVersion>.Default.GetHashCode(LocalVersion);
				return hashCode;
			}
		}
		
		public override string ToString()
		{
			return base.ToString() +
				", " +
				string.Format(
					"ServerVersion: {0}, LocalVersion: {1}, State: {2}",
					ServerVersion,
					LocalVersion,
					State);
		}

		protected bool Equals(ItemDto<TVersion, TMetadata> other)
		{
			return base.Equals(other) && EqualityComparer<TVersion>.Default.Equals(ServerVersion, other.ServerVersion) && EqualityComparer<TVersion>.Default.Equals(LocalVersion, other.LocalVersion);
		}
    }
}
