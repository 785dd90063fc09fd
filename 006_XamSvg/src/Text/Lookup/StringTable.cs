/*
 * Holds 57 fixed strings packed as one byte array and hands each one out lazily through its own
 * accessor. The static constructor allocates the cache and XORs the whole array in place before
 * any accessor can run, so every later read sees plain UTF-8 bytes. On its first call, each
 * GetStringN accessor asks DecodeString to turn a fixed slice of the array into a string and store
 * it in slot N; later calls return that stored instance. The slices sit end to end: each offset
 * equals the previous offset plus the previous length, from 0 up to 1238 + 6 = 1244.
 */
using System.Runtime.InteropServices;

namespace Text.Lookup {
	/// <summary>
	/// The class declares only static fields, so this layout setting has no instance data to
	/// arrange.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	internal class StringTable {

		/// <summary>
		/// After the static constructor finishes, this array holds the unmasked bytes. The lengths
		/// passed to DecodeString count bytes, not characters, so a slice containing multi-byte
		/// UTF-8 sequences yields a string shorter than its length argument.
		/// </summary>
		internal static byte[] EncryptedBytes;
		/// <summary>
		/// One slot per accessor, indexed by the accessor's numeric suffix. A null slot means that
		/// string has not been decoded yet, which is the only thing the ?? in each accessor tests.
		/// </summary>
		internal static string[] StringCache;
		/// <summary>
		/// Decodes length bytes starting at offset and records the result in the given slot, so the
		/// caller's ?? check succeeds on every later call. If offset plus length ran past the end
		/// of the array, GetString would throw ArgumentOutOfRangeException and the slot would stay
		/// null. Nothing here takes a lock, so two threads making a first call at the same moment
		/// may both decode; they store strings of equal content and the last write stays.
		/// </summary>
		private static string DecodeString (int index, int offset, int length) {
			string value = System.Text.Encoding.UTF8.GetString (EncryptedBytes, offset, length);
			StringCache [index] = value;
			return value;
		}

		public static string GetString0 () {
			// Reads bytes 0 through 39. The next slice starts at 0 + 40 = 40, which is why
			// GetString1 uses offset 40.
			return StringCache [0] ?? DecodeString (0, 0, 40);
		}
		public static string GetString1 () {
			// Reads bytes 40 through 129, the longest slice in the table; the next one begins at
			// 40 + 90 = 130.
			return StringCache [1] ?? DecodeString (1, 40, 90);
		}
		public static string GetString2 () {
			return StringCache [2] ?? DecodeString (2, 130, 45);
		}
		public static string GetString3 () {
			return StringCache [3] ?? DecodeString (3, 175, 16);
		}
		public static string GetString4 () {
			return StringCache [4] ?? DecodeString (4, 191, 13);
		}
		public static string GetString5 () {
			return StringCache [5] ?? DecodeString (5, 204, 13);
		}
		public static string GetString6 () {
			return StringCache [6] ?? DecodeString (6, 217, 10);
		}
		public static string GetString7 () {
			return StringCache [7] ?? DecodeString (7, 227, 31);
		}
		public static string GetString8 () {
			return StringCache [8] ?? DecodeString (8, 258, 28);
		}
		public static string GetString9 () {
			// A 79-byte slice covering positions 286 through 364, so GetString10 continues at 365.
			return StringCache [9] ?? DecodeString (9, 286, 79);
		}
		public static string GetString10 () {
			return StringCache [10] ?? DecodeString (10, 365, 38);
		}
		public static string GetString11 () {
			return StringCache [11] ?? DecodeString (11, 403, 27);
		}
		public static string GetString12 () {
			return StringCache [12] ?? DecodeString (12, 430, 36);
		}
		public static string GetString13 () {
			return StringCache [13] ?? DecodeString (13, 466, 27);
		}
		public static string GetString14 () {
			return StringCache [14] ?? DecodeString (14, 493, 36);
		}
		public static string GetString15 () {
			return StringCache [15] ?? DecodeString (15, 529, 25);
		}
		public static string GetString16 () {
			return StringCache [16] ?? DecodeString (16, 554, 35);
		}
		public static string GetString17 () {
			return StringCache [17] ?? DecodeString (17, 589, 21);
		}
		public static string GetString18 () {
			return StringCache [18] ?? DecodeString (18, 610, 30);
		}
		public static string GetString19 () {
			// A three-byte slice, positions 640 through 642. If all three bytes are single-byte
			// UTF-8 characters, the result is three characters long.
			return StringCache [19] ?? DecodeString (19, 640, 3);
		}
		public static string GetString20 () {
			return StringCache [20] ?? DecodeString (20, 643, 12);
		}
		public static string GetString21 () {
			return StringCache [21] ?? DecodeString (21, 655, 20);
		}
		public static string GetString22 () {
			return StringCache [22] ?? DecodeString (22, 675, 8);
		}
		public static string GetString23 () {
			return StringCache [23] ?? DecodeString (23, 683, 11);
		}
		public static string GetString24 () {
			return StringCache [24] ?? DecodeString (24, 694, 9);
		}
		public static string GetString25 () {
			return StringCache [25] ?? DecodeString (25, 703, 7);
		}
		public static string GetString26 () {
			return StringCache [26] ?? DecodeString (26, 710, 16);
		}
		public static string GetString27 () {
			return StringCache [27] ?? DecodeString (27, 726, 10);
		}
		public static string GetString28 () {
			return StringCache [28] ?? DecodeString (28, 736, 18);
		}
		public static string GetString29 () {
			return StringCache [29] ?? DecodeString (29, 754, 18);
		}
		public static string GetString30 () {
			return StringCache [30] ?? DecodeString (30, 772, 8);
		}
		public static string GetString31 () {
			return StringCache [31] ?? DecodeString (31, 780, 13);
		}
		public static string GetString32 () {
			return StringCache [32] ?? DecodeString (32, 793, 17);
		}
		public static string GetString33 () {
			return StringCache [33] ?? DecodeString (33, 810, 11);
		}
		public static string GetString34 () {
			// Five bytes, 821 through 825. Index, offset and length must change together: shifting
			// any offset without adjusting its neighbours would make two strings overlap or leave
			// bytes unused.
			return StringCache [34] ?? DecodeString (34, 821, 5);
		}
		public static string GetString35 () {
			return StringCache [35] ?? DecodeString (35, 826, 6);
		}
		public static string GetString36 () {
			return StringCache [36] ?? DecodeString (36, 832, 16);
		}
		public static string GetString37 () {
			return StringCache [37] ?? DecodeString (37, 848, 7);
		}
		public static string GetString38 () {
			// Positions 855 through 902. The next slice is only three bytes, 903 through 905.
			return StringCache [38] ?? DecodeString (38, 855, 48);
		}
		public static string GetString39 () {
			return StringCache [39] ?? DecodeString (39, 903, 3);
		}
		public static string GetString40 () {
			return StringCache [40] ?? DecodeString (40, 906, 26);
		}
		public static string GetString41 () {
			return StringCache [41] ?? DecodeString (41, 932, 20);
		}
		public static string GetString42 () {
			return StringCache [42] ?? DecodeString (42, 952, 26);
		}
		public static string GetString43 () {
			// A 53-byte slice from 978 through 1030, so GetString44 starts at 978 + 53 = 1031.
			return StringCache [43] ?? DecodeString (43, 978, 53);
		}
		public static string GetString44 () {
			return StringCache [44] ?? DecodeString (44, 1031, 16);
		}
		public static string GetString45 () {
			return StringCache [45] ?? DecodeString (45, 1047, 43);
		}
		public static string GetString46 () {
			return StringCache [46] ?? DecodeString (46, 1090, 35);
		}
		public static string GetString47 () {
			return StringCache [47] ?? DecodeString (47, 1125, 12);
		}
		public static string GetString48 () {
			return StringCache [48] ?? DecodeString (48, 1137, 13);
		}
		public static string GetString49 () {
			return StringCache [49] ?? DecodeString (49, 1150, 12);
		}
		public static string GetString50 () {
			return StringCache [50] ?? DecodeString (50, 1162, 32);
		}
		public static string GetString51 () {
			return StringCache [51] ?? DecodeString (51, 1194, 7);
		}
		public static string GetString52 () {
			return StringCache [52] ?? DecodeString (52, 1201, 8);
		}
		public static string GetString53 () {
			return StringCache [53] ?? DecodeString (53, 1209, 8);
		}
		public static string GetString54 () {
			return StringCache [54] ?? DecodeString (54, 1217, 10);
		}
		public static string GetString55 () {
			return StringCache [55] ?? DecodeString (55, 1227, 11);
		}
		public static string GetString56 () {
			// The final slice covers positions 1238 through 1243. Adding another accessor would
			// need slot 57, so the cache allocation in the static constructor would have to grow
			// too.
			return StringCache [56] ?? DecodeString (56, 1238, 6);
		}
		/// <summary>
		/// The runtime runs this once, before the first access to any static member, so no accessor
		/// can see the array in its stored form or a null cache.
		/// </summary>
		static StringTable () {
			// 57 slots, one for each accessor from GetString0 through GetString56. A larger index
			// would throw IndexOutOfRangeException in the accessor before DecodeString is reached.
			StringCache = new string[57];
			// The literal is stored masked; the loop below rewrites it in place, and the slice
			// offsets refer to positions in this same array.
			EncryptedBytes = new byte[] { 249, 221, 207, 210, 158, 210, 140, 254, 203, 217, 197, 129, 197, 207, 197, 203, 221, 222, 220, 153, 216, 208, 206, 157, 201, 130, 205, 145, 194, 216, 148, 206, 184, 246, 168, 241, 174, 244, 191, 240, 209, 245, 231, 250, 182, 250, 164, 227, 245, 233, 184, 190, 229, 174, 225, 186, 188, 179, 230, 248, 229, 254, 246, 249, 143, 214, 147, 219, 147, 151, 151, 222, 159, 195, 131, 142, 136, 148, 144, 151, 155, 146, 150, 141, 195, 132, 200, 128, 138, 136, 197, 140, 218, 215, 149, 153, 163, 172, 166, 164, 171, 161, 184, 240, 185, 245, 189, 185, 189, 240, 185, 233, 250, 178, 182, 183, 187, 173, 143, 180, 168, 182, 237, 170, 238, 170, 172, 174, 19, 86, 123, 95, 73, 84, 28, 80, 2, 74, 83, 118, 79, 67, 80, 77, 124, 84, 74, 90, 91, 91, 6, 29, 73, 2, 77, 29, 22, 94, 71, 125, 111, 98, 111, 97, 72, 96, 126, 110, 103, 103, 58, 33, 125, 53, 121, 86, 108, 124, 99, 41, 99, 63, 122, 116, 126, 127, 48, 119, 127, 123, 120, 70, 28, 12, 19, 89, 19, 79, 10, 4, 14, 15, 64, 41, 53, 17, 3, 30, 74, 6, 88, 31, 23, 19, 16, 93, 36, 32, 6, 22, 13, 71, 9, 85, 2, 107, 30, 26, 56, 40, 55, 125, 63, 99, 38, 46, 52, 103, 63, 116, 39, 123, 42, 60, 42, 42, 46, 51, 55, 55, 112, 42, 100, 42, 44, 46, 153, 214, 251, 223, 201, 212, 156, 208, 130, 197, 207, 211, 134, 220, 149, 216, 154, 201, 221, 205, 203, 205, 210, 216, 214, 147, 222, 196, 218, 219, 231, 195, 237, 240, 184, 244, 174, 248, 170, 229, 162, 224, 239, 239, 245, 243, 246, 228, 243, 245, 236, 185, 234, 240, 188, 230, 163, 238, 232, 234, 164, 234, 180, 181, 152, 214, 147, 218, 147, 207, 155, 132, 134, 151, 136, 167, 219, 147, 150, 144, 159, 219, 144, 156, 151, 152, 148, 137, 180, 206, 132, 131, 131, 146, 216, 213, 163, 165, 166, 172, 188, 242, 183, 249, 191, 187, 187, 244, 187, 148, 178, 162, 161, 235, 165, 227, 254, 168, 250, 181, 242, 160, 189, 176, 186, 187, 177, 167, 6, 11, 93, 90, 71, 65, 75, 13, 76, 66, 84, 72, 80, 66, 4, 86, 83, 65, 93, 106, 72, 88, 71, 13, 79, 9, 16, 70, 22, 84, 91, 91, 121, 127, 122, 104, 103, 97, 120, 45, 118, 108, 32, 122, 55, 122, 87, 115, 125, 96, 40, 100, 36, 63, 107, 61, 97, 126, 113, 125, 122, 114, 102, 57, 74, 30, 27, 0, 0, 8, 76, 3, 3, 23, 9, 23, 3, 71, 23, 12, 0, 30, 43, 15, 25, 4, 76, 0, 72, 83, 24, 81, 21, 24, 26, 6, 62, 57, 41, 32, 32, 59, 108, 57, 45, 99, 59, 112, 59, 20, 50, 34, 33, 107, 37, 99, 126, 55, 124, 46, 63, 50, 60, 61, 51, 37, 120, 117, 223, 216, 193, 199, 201, 143, 194, 204, 214, 202, 214, 196, 134, 212, 205, 223, 223, 232, 206, 222, 197, 143, 193, 135, 146, 198, 195, 216, 216, 208, 148, 219, 235, 255, 225, 255, 235, 175, 255, 228, 248, 230, 211, 247, 225, 252, 180, 248, 186, 221, 241, 237, 205, 246, 230, 248, 168, 179, 246, 248, 248, 246, 248, 181, 153, 130, 146, 140, 212, 207, 151, 220, 159, 155, 155, 211, 155, 180, 146, 130, 129, 203, 133, 217, 183, 145, 138, 156, 158, 154, 148, 144, 130, 146, 167, 156, 176, 174, 155, 191, 169, 180, 252, 176, 226, 176, 169, 187, 163, 253, 191, 244, 167, 163, 163, 235, 163, 255, 191, 188, 190, 191, 181, 163, 236, 172, 231, 168, 121, 93, 79, 106, 65, 67, 67, 95, 111, 66, 80, 81, 79, 73, 67, 102, 85, 87, 87, 75, 115, 94, 76, 77, 91, 93, 87, 98, 83, 91, 81, 86, 126, 110, 108, 92, 125, 106, 79, 108, 97, 107, 101, 87, 111, 116, 109, 103, 118, 126, 75, 112, 100, 122, 85, 115, 124, 118, 98, 66, 127, 109, 113, 86, 5, 6, 5, 8, 0, 11, 47, 2, 15, 14, 1, 15, 2, 55, 5, 23, 27, 22, 29, 13, 27, 13, 53, 14, 33, 22, 28, 20, 21, 3, 17, 17, 3, 56, 0, 32, 41, 39, 32, 36, 37, 43, 52, 4, 40, 38, 38, 41, 63, 63, 17, 42, 13, 58, 48, 56, 49, 39, 57, 62, 56, 18, 58, 52, 200, 199, 205, 205, 232, 198, 192, 193, 239, 204, 196, 196, 238, 198, 215, 230, 214, 210, 219, 210, 251, 201, 217, 211, 198, 229, 217, 212, 193, 199, 219, 199, 254, 223, 250, 232, 224, 252, 234, 226, 240, 238, 201, 242, 202, 232, 229, 225, 219, 232, 225, 247, 253, 200, 245, 249, 230, 251, 216, 244, 255, 240, 252, 225, 186, 153, 141, 159, 139, 129, 152, 185, 139, 141, 148, 174, 136, 174, 139, 150, 130, 154, 149, 138, 136, 152, 198, 155, 155, 159, 149, 184, 155, 150, 147, 144, 153, 164, 189, 187, 173, 170, 236, 171, 171, 175, 165, 175, 167, 170, 161, 229, 183, 174, 171, 173, 254, 172, 168, 188, 160, 167, 240, 166, 191, 163, 188, 245, 82, 74, 69, 90, 88, 72, 22, 75, 75, 80, 88, 64, 75, 84, 82, 66, 0, 64, 8, 68, 18, 68, 13, 64, 30, 72, 2, 76, 26, 76, 7, 72, 38, 112, 60, 116, 93, 121, 107, 45, 112, 102, 110, 101, 99, 117, 97, 119, 58, 120, 106, 124, 127, 107, 121, 121, 84, 114, 99, 101, 68, 114, 122, 113, 15, 25, 13, 27, 29, 48, 41, 21, 18, 6, 18, 8, 11, 2, 10, 17, 27, 23, 43, 15, 25, 4, 76, 0, 82, 1, 21, 31, 18, 18, 6, 16, 56, 107, 13, 37, 43, 34, 41, 35, 54, 99, 3, 41, 39, 41, 35, 32, 62, 123, 48, 56, 45, 17, 57, 42, 104, 40, 97, 44, 118, 63, 53, 38, 229, 199, 204, 147, 213, 157, 209, 226, 204, 230, 204, 196, 203, 194, 202, 209, 249, 211, 217, 215, 217, 218, 216, 235, 219, 192, 217, 211, 218, 210, 231, 220, 240, 238, 168, 234, 230, 238, 226, 234, 231, 231, 172, 161, 241, 186, 255, 181, 231, 183, 184, 241, 163, 228, 173, 224, 190, 179, 254, 240, 251, 242, 169, 238, 216, 150, 155, 159, 137, 207, 143, 133, 131, 141, 135, 132, 130, 203, 196, 146, 199, 128, 200, 132, 210, 223, 148, 192, 137, 194, 141, 221, 214, 153, 149, 152, 175, 246, 179, 251, 179, 142, 185, 185, 173, 174, 161, 181, 175, 168, 170, 140, 190, 151, 183, 184, 186, 182, 178, 186, 242, 160, 166, 182, 236, 247, 135, 176, 94, 98, 70, 71, 75, 93, 127, 68, 88, 70, 101, 77, 67, 74, 65, 75, 78, 27, 85, 76, 77, 75, 28, 95, 87, 19, 95, 87, 22, 67, 77, 69, 111, 43, 91, 127, 105, 70, 97, 108, 101, 102, 83, 120, 117, 115, 97, 104, 52, 67, 121, 116, 127, 109, 117, 115, 60, 126, 99, 114, 121, 101, 120, 124, 8, 38, 1, 10, 28, 0, 31, 2, 4, 23, 78, 15, 3, 19, 23, 17, 27, 21, 28, 24, 12, 27, 15, 4, 1, 7, 21, 28 };
			// Walks every position once. The mask depends on the position, so each byte must be
			// processed at its own index, and the loop must run exactly once, because XOR is its
			// own inverse and a second pass would restore the stored form.
			for (int i = 0; i < EncryptedBytes.Length; i++) {
				// The byte is promoted to int for the XOR, and the cast keeps only the low 8 bits.
				// The mask therefore repeats every 256 positions. For example, at i = 1 the mask
				// is 1 ^ 170 = 171, and at i = 300 the int 300 ^ 170 = 390 truncates to 134, the
				// same value as 44 ^ 170 for position 44.
				EncryptedBytes [i] = (byte)(EncryptedBytes [i] ^ i ^ 170);
			}
		}
	}
}
