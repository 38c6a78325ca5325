/*
 * Holds a 32-byte file content hash as four 64-bit parts, so equality is four integer comparisons
 * rather than an array walk. A hash is built either from raw bytes, read eight at a time, or from
 * the 64-character hex string that ToString writes, so the two text forms round-trip. The
 * operators and Equals(object) all end in the private part-by-part check.
 */
using System;
using System.Linq;

using Sync.Common.Contracts;

namespace Sync.Common.Entities.FileSystem {
	public class FileHash {
		public FileHash(byte[] byteArray) {
			Guard.NotNull(byteArray, "byteArray");
			// Exactly 32 bytes are accepted: four parts of sizeof(long) each.
			Guard.Requires(byteArray.Length == NumberOfParts * sizeof(long), "byteArray", "should have Length == " + NumberOfParts * sizeof(long));

			part1 = ToLittleEndian(byteArray, 0);
			part2 = ToLittleEndian(byteArray, 8);
			part3 = ToLittleEndian(byteArray, 16);
			part4 = ToLittleEndian(byteArray, 24);
		}


		protected FileHash(long part1, long part2, long part3, long part4) {
			this.part1 = part1;
			this.part2 = part2;
			this.part3 = part3;
			this.part4 = part4;
		}

		public static bool operator==(FileHash left, FileHash right) {
			return Equals(left, right);
		}

		public static bool operator!=(FileHash left, FileHash right) {
			return !Equals(left, right);
		}

		public static string GetString(FileHash fileHash) {
			return fileHash != null ? fileHash.ToString() : null;
		}

		/// <summary>
		/// Null, empty or whitespace text gives null rather than an error, matching GetString's
		/// null result for a null hash.
		/// </summary>
		public static FileHash CreateFromString(string stringHash) {
			if (string.IsNullOrWhiteSpace(stringHash)) {
				return null;
			}

			if (stringHash.Length != NumberOfParts * PartSize) {
				throw new ArgumentException("String hash has incorrect length", "stringHash");
			}

			// Takes every sixteenth index (0, 16, 32, 48) and parses the 16 hex characters there;
			// base-16 Convert.ToInt64 reads values above 7fffffffffffffff as negative, which is
			// how the x16 format in ToString writes them.
			long[] longArray = Enumerable.Range(0, stringHash.Length).Where(x => x % PartSize == 0).Select(x => Convert.ToInt64(stringHash.Substring(x, PartSize), 16))
				.ToArray();

			return new FileHash(longArray[0], longArray[1], longArray[2], longArray[3]);
		}

		public FileHash Copy() {
			return new FileHash(part1, part2, part3, part4);
		}

		public override bool Equals(object obj) {
			var anotherHash = obj as FileHash;

			return anotherHash != null && Equals(anotherHash);
		}

		public override int GetHashCode() {
			return 0 ^ (part1.GetHashCode() * 397) ^ (part2.GetHashCode() * 397) ^ (part3.GetHashCode() * 397) ^ (part4.GetHashCode() * 397);
		}

		public override string ToString() {
			return part1.ToString("x" + PartSize) + part2.ToString("x" + PartSize) + part3.ToString("x" + PartSize) + part4.ToString("x" + PartSize);
		}

		/// <summary>
		/// The first byte of each 8-byte group lands in the top bits: for offset 8, index 8 shifts
		/// by 56 and index 15 by 0.
		/// </summary>
		private static long ToLittleEndian(byte[] buffer, int offset) {
			long result = 0;

			for (int index = offset; index < offset + sizeof(long); index++) {
				result |= (long)buffer[index] << ((((sizeof(long) + offset) - 1) * BitsCountInOneByte) - (index * BitsCountInOneByte));
			}

			return result;
		}

		private bool Equals(FileHash anotherHash) {
			if (ReferenceEquals(this, anotherHash)) {
				return true;
			}

			return part1 == anotherHash.part1 && part2 == anotherHash.part2 && part3 == anotherHash.part3 && part4 == anotherHash.part4;
		}

		private const int BitsCountInOneByte = 8;
		private const int NumberOfParts = 4;
		private const int PartSize = 16;

		private readonly long part1;

		private readonly long part2;

		private readonly long part3;

		private readonly long part4;
	}
}
