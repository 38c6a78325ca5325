/*
 * Holds one downloadable update as XML-serializable properties and gives it value equality. Two
 * instances are equal when all six properties match, using ordinal string comparison and the size,
 * and the hash code mixes the same six values so equal instances hash alike.
 */
using System.Xml.Serialization;

namespace Sync.Desktop.Updater.Entities
{
	/// <summary>
	/// Contains update info
	/// </summary>
	public class ProductUpdate
	{
		/// <summary>
		/// Version to which the client should update
		/// </summary>
		[XmlElement(ElementName = "Version")]
		public string Version { get; set; }

		/// <summary>
		/// Url where the the client can download the update
		/// </summary>
		[XmlElement(ElementName = "Url")]
		public string Url { get; set; }

		/// <summary>
		/// Size in bytes of update
		/// </summary>
		[XmlElement(ElementName = "Size")]
		public long Size { get; set; }

		/// <summary>
		/// Sha256 of update
		/// </summary>
		[XmlElement(ElementName = "Sha256")]
		public string Sha256 { get; set; }

		/// <summary>
		/// File name that contains installer and payload
		/// </summary>
		[XmlElement(ElementName = "FileName")]
		public string FileName { get; set; }

		/// <summary>
		/// Command line arguments passed to the bundle (optional)
		/// </summary>
		[XmlElement(ElementName = "CommandLineArgs")]
		public string CommandLineArgs { get; set; }

		#region Equality members

		public static bool operator ==(ProductUpdate left, ProductUpdate right)
		{
			// The static object.Equals handles null on either side before calling the override, so
			// both operands may be null.
			return Equals(left, right);
		}

		public static bool operator !=(ProductUpdate left, ProductUpdate right)
		{
			return !Equals(left, right);
		}

		public override bool Equals(object obj)
		{
			if(ReferenceEquals(null, obj))
			{
				return false;
			}
			if(ReferenceEquals(this, obj))
			{
				return true;
			}
			// The types must match exactly, so a subclass instance never equals a base instance
			// even when every property matches.
			if(obj.GetType() != GetType())
			{
				return false;
			}
			return Equals((ProductUpdate)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int result = Version != null ? Version.GetHashCode() : 0;
				// Each step multiplies by 397 and XORs in the next hash, wrapping silently under
				// unchecked, and a null property contributes 0. With Version and Url null and Size
				// 5, result goes 0, then 0, then 0 ^ 5 = 5.
				result = (result * 397) ^ (Url != null ? Url.GetHashCode() : 0);
				result = (result * 397) ^ Size.GetHashCode();
				result = (result * 397) ^ (Sha256 != null ? Sha256.GetHashCode() : 0);
				result = (result * 397) ^ (FileName != null ? FileName.GetHashCode() : 0);
				result = (result * 397) ^ (CommandLineArgs != null ? CommandLineArgs.GetHashCode() : 0);
				return result;
			}
		}

		public override string ToString()
		{
			// The text leaves out CommandLineArgs, although equality compares it.
			return string.Format(@"Version: {0}, Url: {1}, Size: {2}, Sha256: {3}, FileName: {4}", Version, Url, Size, Sha256, FileName);
		}

		protected bool Equals(ProductUpdate other)
		{
			// This is only reached after the null and type checks above, so other is never null
			// here.
			return string.Equals(Version, other.Version) && string.Equals(Url, other.Url) && Size == other.Size && string.Equals(Sha256, other.Sha256) && string.Equals(FileName, other.FileName) && string.Equals(CommandLineArgs, other.CommandLineArgs);
		}		

		#endregion
	}
}
