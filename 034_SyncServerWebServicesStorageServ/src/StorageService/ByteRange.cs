/*
 * Defines ByteRange, an immutable inclusive range of byte positions that is checked when it is
 * built. Equality compares both ends, and ToString prints them with group separators.
 */
using System;
using Sync.Common.Contracts;

namespace Sync.Server.WebServices.StorageService.Client.StorageService
{
	public class ByteRange
	{
		public ByteRange( long firstBytePosition, long lastBytePosition )
		{
			// Together with the next check this guarantees 0 <= first <= last, so ByteCount is at
			// least 1.
			Guard.Requires( firstBytePosition >= 0, "firstBytePosition" );
			Guard.Requires( firstBytePosition <= lastBytePosition, "lastBytePosition", "firstBytePosition <= lastBytePosition" );

			FirstBytePosition = firstBytePosition;
			LastBytePosition = lastBytePosition;
		}

		public long ByteCount
		{
			// Both ends are inclusive. For 0 to 99 the count is 99 - 0 + 1 = 100, and when first
			// equals last it is 1.
			get { return LastBytePosition - FirstBytePosition + 1; }
		}

		public long FirstBytePosition { get; private set; }

		public long LastBytePosition { get; private set; }

		#region Equality members

		public static bool operator ==( ByteRange left, ByteRange right )
		{
			return Object.Equals(left, right);
		}

		public static bool operator !=( ByteRange left, ByteRange right )
		{
			return !Object.Equals(left, right);
		}

		public override bool Equals( object obj )
		{
			if ( ReferenceEquals(null, obj) )
				return false;

			if ( ReferenceEquals(this, obj) )
				return true;

			if ( obj.GetType() != GetType() )
				return false;

			return Equals((ByteRange)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// This combines both positions, so the ranges 0-10 and 10-0 are hashed in a
				// different order.
				int hashCode = FirstBytePosition.GetHashCode();
				hashCode = ( hashCode * 397 ) ^ LastBytePosition.GetHashCode();
				return hashCode;
			}
		}

		public override string ToString()
		{
			// N0 adds the current culture's group separator. For 0 and 1048575 in en-US the output
			// is "0 - 1,048,575".
			return String.Format( "{0:N0} - {1:N0}", FirstBytePosition, LastBytePosition );
		}

		protected bool Equals( ByteRange other )
		{
			return FirstBytePosition == other.FirstBytePosition && LastBytePosition == other.LastBytePosition;
		}

		#endregion
	}
}
