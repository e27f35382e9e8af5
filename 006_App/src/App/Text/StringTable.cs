/*
 * Holds a table of text constants packed into one XOR-masked byte array and hands out each one
 * through its own fixed-slot accessor. The static constructor allocates a 139-slot cache and
 * unmasks the whole array in place, once, before any member of the class is used. Each GetStringN
 * accessor returns its slot from the cache. On a miss it calls Decode with its slot number and the
 * offset and length of its byte slice, and Decode turns that slice into a UTF-8 string and stores
 * it in the slot. Slices lie end to end, so each accessor's offset is the previous accessor's
 * offset plus its length.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace App.Text {
    /// <summary>
    /// LayoutKind.Auto lets the runtime order the class's fields as it likes, and the CharSet
    /// setting matters only if an instance is marshaled to native code; neither one changes how the
    /// table is read from managed code.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    internal class StringTable {
        /// <summary>
        /// Shared by every accessor: Decode reads slices of it by offset and length, so changing
        /// one byte or the array's length alters or breaks every string whose slice covers that
        /// position.
        /// </summary>
        internal static byte[] EncodedBytes;
        /// <summary>
        /// One slot per accessor, indexed 0 to 138. A null slot means that string has not been
        /// decoded yet; a filled slot is returned as it is on every later call.
        /// </summary>
        internal static string[] CachedStrings;

        /// <summary>
        /// The runtime runs this once per application domain, before the first access to any static
        /// member. That guarantees the unmasking below has finished before any accessor reads a
        /// slice.
        /// </summary>
        static StringTable() { CachedStrings = new string[139]; EncodedBytes = new byte[] { 235, 239, 236, 237, 235, 249, 248, 229, 240, 230, 229, 229, 227, 241, 247, 245, 234, 233, 247, 255, 255, 242, 236, 252, 241, 248, 248, 254, 251, 242, 228, 231, 197, 202, 222, 204, 204, 192, 195, 198, 212, 211, 206, 212, 200, 203, 201, 193, 223, 205, 222, 202, 214, 205, 217, 217, 208, 193, 223, 220, 215, 217, 198, 193, 186, 187, 186, 160, 189, 186, 188, 172, 166, 161, 172, 174, 165, 183, 165, 182, 169, 173, 185, 176, 186, 175, 174, 178, 195, 133, 128, 159, 169, 155, 155, 150, 171, 191, 161, 166, 160, 188, 226, 167, 166, 162, 180, 162, 163, 181, 176, 182, 244, 177, 188, 184, 170, 150, 178, 174, 166, 178, 188, 189, 150, 167, 166, 186, 94, 78, 75, 93, 75, 75, 1, 94, 75, 68, 78, 84, 86, 9, 71, 74, 87, 93, 74, 92, 91, 75, 78, 84, 83, 95, 85, 71, 87, 91, 68, 71, 101, 125, 97, 122, 103, 96, 98, 108, 110, 35, 97, 98, 101, 98, 119, 118, 123, 120, 123, 118, 107, 113, 104, 51, 120, 119, 113, 101, 50, 81, 48, 125, 13, 13, 170, 202, 172, 204, 41, 63, 160, 192, 68, 68, 20, 33, 166, 198, 40, 95, 186, 218, 42, 63, 190, 222, 86, 86, 36, 55, 4, 0, 27, 19, 58, 33, 45, 9, 140, 236, 104, 31, 99, 129, 227, 5, 3, 16, 96, 23, 152, 248, 10, 124, 122, 26, 27, 15, 1, 60, 54, 37, 33, 54, 38, 48, 246, 248, 251, 249, 220, 192, 216, 200, 193, 215, 252, 242, 195, 196, 209, 215, 211, 207, 193, 234, 203, 214, 200, 216, 238, 251, 251, 244, 239, 232, 247, 224, 216, 217, 205, 199, 218, 208, 217, 222, 199, 209, 220, 197, 195, 211, 197, 204, 214, 200, 199, 213, 209, 222, 216, 220, 208, 223, 213, 177, 229, 242, 224, 181, 163, 143, 200, 157, 129, 207, 206, 207, 194, 144, 133, 149, 198, 169, 133, 136, 159, 219, 140, 150, 222, 221, 220, 142, 151, 135, 208, 180, 155, 150, 157, 153, 139, 175, 172, 187, 171, 188, 191, 237, 182, 172, 224, 227, 162, 162, 176, 164, 179, 183, 171, 247, 180, 187, 189, 169, 179, 163, 160, 189, 191, 180, 181, 161, 67, 68, 70, 6, 68, 92, 67, 67, 13, 69, 69, 68, 66, 8, 69, 85, 74, 122, 104, 112, 97, 124, 112, 116, 119, 125, 100, 17, 69, 82, 64, 21, 66, 106, 122, 109, 121, 110, 126, 104, 75, 103, 32, 117, 105, 39, 38, 42, 108, 42, 127, 124, 106, 107, 117, 115, 117, 51, 120, 112, 100, 115, 99, 116, 24, 14, 72, 0, 10, 8, 3, 25, 66, 11, 1, 19, 2, 16, 5, 23, 31, 91, 17, 29, 94, 22, 18, 93, 9, 67, 74, 63, 70, 10, 16, 16, 62, 42, 33, 37, 61, 111, 41, 32, 35, 42, 44, 97, 39, 35, 32, 55, 63, 40, 43, 121, 48, 42, 48, 49, 125, 54, 61, 33, 34, 46, 120, 117, 216, 206, 196, 198, 207, 203, 201, 201, 140, 131, 243, 213, 207, 203, 200, 133, 212, 206, 212, 213, 145, 218, 209, 205, 198, 202, 144, 208, 208, 195, 209, 199, 170, 249, 237, 229, 225, 238, 232, 176, 249, 179, 253, 250, 182, 250, 190, 170, 225, 170, 229, 182, 229, 173, 225, 167, 233, 160, 237, 171, 237, 163, 233, 227, 219, 133, 135, 135, 139, 155, 141, 143, 142, 134, 148, 140, 137, 133, 141, 137, 159, 159, 157, 138, 149, 139, 147, 141, 189, 184, 190, 164, 186, 187, 249, 255, 247, 246, 245, 244, 243, 242, 241, 240, 255, 254, 253, 252, 251, 250, 249, 248, 231, 230, 229, 228, 227, 226, 225, 224, 239, 238, 237, 236, 235, 234, 233, 232, 23, 22, 21, 20, 19, 18, 17, 16, 31, 30, 29, 28, 27, 26, 25, 24, 7, 6, 5, 4, 3, 2, 1, 0, 15, 14, 13, 12, 11, 10, 9, 8, 55, 54, 53, 52, 51, 50, 49, 48, 63, 62, 61, 60, 59, 58, 57, 56, 39, 38, 37, 36, 35, 34, 33, 32, 47, 46, 45, 44, 43, 42, 41, 40, 87, 86, 85, 100, 100, 56, 45, 63, 44, 42, 46, 38, 71, 71, 37, 17, 14, 30, 21, 9, 10, 26, 24, 93, 6, 28, 80, 20, 14, 18, 23, 0, 62, 46, 104, 40, 32, 111, 45, 56, 54, 43, 37, 47, 50, 46, 39, 36, 46, 62, 60, 121, 44, 58, 45, 40, 55, 32, 36, 52, 50, 119, 124, 124, 138, 220, 193, 221, 198, 192, 217, 217, 130, 215, 200, 196, 134, 201, 193, 198, 223, 200, 203, 216, 204, 198, 156, 222, 192, 214, 212, 212, 216, 195, 221, 212, 230, 248, 133, 131, 218, 192, 199, 200, 204, 185, 160, 140, 140, 194, 233, 228, 243, 247, 217, 253, 250, 237, 249, 238, 225, 169, 176, 156, 156, 223, 245, 231, 142, 156, 137, 155, 139, 166, 136, 215, 194, 238, 234, 162, 135, 139, 136, 128, 136, 219, 187, 145, 159, 150, 146, 199, 210, 254, 250, 165, 158, 133, 155, 130, 163, 165, 175, 233, 171, 183, 175, 168, 178, 183, 169, 174, 168, 231, 176, 170, 250, 186, 186, 182, 172, 171, 252, 169, 186, 186, 163, 241, 183, 163, 160, 176, 71, 91, 92, 7, 0, 34, 38, 16, 31, 30, 29, 28, 27, 26, 25, 24, 7, 6, 5, 4, 3, 2, 1, 0, 15, 14, 13, 12, 11, 10, 9, 8, 55, 54, 53, 52, 51, 50, 49, 48, 63, 62, 61, 60, 59, 58, 57, 56, 39, 38, 37, 36, 35, 34, 33, 32, 47, 46, 45, 44, 43, 42, 41, 40, 87, 86, 85, 84, 83, 82, 81, 80, 95, 94, 93, 92, 91, 90, 89, 88, 71, 70, 69, 68, 67, 66, 65, 64, 79, 78, 77, 76, 75, 74, 73, 72, 119, 118, 117, 116, 115, 114, 113, 112, 127, 126, 77, 75, 30, 106, 1, 40, 59, 50, 52, 1, 115, 11, 53, 48, 55, 11, 125, 1, 58, 54, 32, 51, 197, 217, 197, 241, 131, 236, 192, 196, 199, 205, 212, 232, 194, 255, 137, 241, 213, 208, 221, 215, 230, 146, 248, 216, 196, 218, 211, 212, 238, 154, 245, 197, 250, 221, 237, 251, 253, 230, 227, 227, 244, 248, 176, 252, 168, 252, 181, 248, 180, 224, 170, 228, 198, 178, 211, 206, 196, 246, 226, 226, 255, 248, 250, 219, 165, 165, 173, 168, 190, 166, 204, 189, 144, 134, 144, 128, 148, 142, 138, 130, 218, 169, 157, 136, 139, 154, 143, 137, 210, 136, 192, 140, 214, 205, 212, 174, 158, 164, 163, 172, 160, 245, 236, 182, 243, 190, 157, 233, 189, 247, 185, 236, 161, 234, 165, 156, 172, 173, 179, 175, 242, 178, 180, 181, 191, 185, 179, 245, 66, 78, 73, 77, 75, 93, 95, 13, 86, 76, 0, 83, 67, 86, 81, 64, 73, 79, 84, 80, 80, 74, 68, 80, 83, 80, 89, 94, 69, 86, 90, 81, 120, 100, 97, 109, 121, 102, 98, 105, 109, 116, 115, 64, 86, 78, 91, 70, 72, 94, 92, 92, 80, 75, 85, 92, 94, 64, 79, 93, 89, 86, 80, 84, 40, 39, 45, 18, 94, 18, 76, 30, 7, 23, 64, 50, 53, 40, 33, 29, 10, 18, 10, 0, 42, 22, 17, 24, 1, 7, 17, 28, 6, 87, 0, 26, 106, 105, 51, 120, 51, 109, 108, 62, 39, 55, 96, 17, 39, 52, 55, 50, 53, 41, 60, 10, 59, 60, 41, 47, 55, 115, 36, 62, 118, 117, 116, 38, 207, 223, 136, 236, 192, 204, 222, 212, 210, 215, 197, 197, 242, 200, 207, 192, 212, 155, 204, 214, 158, 157, 156, 206, 215, 199, 144, 244, 216, 212, 198, 204, 250, 255, 237, 237, 221, 220, 195, 217, 237, 232, 229, 239, 166, 243, 235, 165, 184, 232, 252, 252, 234, 177, 246, 249, 243, 231, 229, 226, 243, 229, 187, 246, 130, 138, 132, 133, 139, 129, 139, 136, 131, 150, 148, 137, 197, 196, 199, 198, 143, 139, 156, 152, 138, 150, 146, 154, 210, 146, 128, 152, 214, 150, 129, 129, 162, 235, 188, 166, 165, 170, 162, 247, 226, 130, 144, 136, 230, 239, 133, 176, 174, 179, 248, 139, 187, 174, 169, 184, 161, 167, 249, 144, 166, 190, 244, 167, 79, 95, 93, 91, 64, 74, 72, 13, 67, 3, 78, 84, 74, 75, 4, 74, 72, 27, 93, 84, 78, 75, 69, 29, 68, 82, 92, 68, 83, 23, 82, 90, 120, 43, 125, 122, 107, 125, 44, 104, 111, 98, 105, 109, 38, 102, 96, 97, 104, 126, 107, 106, 50, 63, 114, 114, 102, 51, 101, 97, 114, 118, 96, 124, 4, 12, 24, 8, 29, 28, 27, 2, 16, 7, 67, 66, 69, 68, 71, 16, 9, 30, 10, 56, 46, 54, 92, 85, 49, 1, 21, 16, 2, 18, 84, 52, 41, 40, 39, 60, 32, 59, 101, 41, 35, 55, 33, 50, 50, 40, 54, 32, 47, 40, 61, 43, 113, 51, 61, 46, 38, 126, 37, 33, 50, 54, 32, 48, 203, 207, 204, 198, 192, 128, 222, 200, 211, 214, 197, 210, 210, 198, 192, 193, 213, 213, 221, 204, 204, 216, 222, 205, 199, 192, 212, 208, 195, 211, 215, 212, 238, 234, 253, 253, 230, 160, 248, 226, 233, 230, 238, 192, 214, 206, 164, 173, 219, 238, 236, 241, 202, 240, 247, 248, 252, 193, 245, 224, 227, 242, 231, 225, 195, 170, 152, 128, 206, 157, 137, 153, 151, 145, 142, 132, 130, 199, 133, 197, 148, 142, 148, 149, 222, 144, 142, 221, 151, 158, 128, 133, 143, 215, 149, 133, 163, 235, 188, 166, 165, 170, 162, 225, 226, 173, 175, 181, 230, 178, 180, 161, 187, 175, 177, 183, 185, 158, 172, 180, 134, 188, 187, 180, 184, 178, 185, 180, 67, 71, 73, 95, 66, 70, 79, 72, 76, 80, 69, 68, 94, 87, 65, 87, 83, 90, 86, 87, 81, 75, 85, 91, 91, 80, 81, 69, 95, 88, 90, 26, 120, 110, 121, 124, 107, 124, 120, 99, 109, 119, 105, 103, 111, 100, 101, 113, 115, 116, 118, 54, 108, 122, 109, 104, 119, 96, 100, 46, 119, 103, 100, 65, 15, 24, 28, 31, 15, 29, 5, 12, 0, 15, 5, 66, 32, 33, 34, 39, 57, 58, 72, 74, 11, 12, 25, 15, 93, 7, 2, 24, 23, 27, 2, 5, 36, 42, 43, 42, 33, 58, 34, 57, 125, 37, 50, 36, 53, 47, 121, 62, 106, 38, 114, 115, 116, 59, 57, 43, 59, 48, 53, 33, 58, 54, 58, 37, 223, 216, 192, 220, 221, 202, 222, 146, 196, 209, 197, 210, 206, 154, 223, 149, 199, 205, 221, 203, 205, 214, 211, 211, 222, 218, 198, 212, 212, 210, 192, 212, 227, 229, 252, 236, 252, 225, 237, 225, 230, 230, 246, 241, 246, 238, 231, 234, 244, 253, 241, 254, 237, 250, 238, 235, 247, 225, 188, 231, 243, 229, 231, 252, 133, 133, 199, 139, 155, 134, 128, 137, 151, 144, 133, 147, 201, 148, 151, 138, 155, 159, 156, 150, 144, 208, 140, 136, 128, 144, 152, 144, 133, 146, 153, 148, 163, 167, 188, 166, 244, 186, 191, 168, 176, 236, 165, 172, 167, 174, 168, 176, 169, 186, 191, 188, 241, 178, 189, 177, 165, 178, 162, 180, 163, 164, 181, 178, 79, 4, 73, 74, 90, 70, 67, 67, 87, 80, 65, 70, 67, 8, 87, 70, 91, 85, 90, 80, 82, 83, 85, 83, 85, 28, 89, 94, 69, 66, 71, 80, 120, 36, 111, 96, 104, 123, 111, 98, 108, 101, 105, 102, 41, 106, 107, 103, 115, 119, 125, 91, 108, 112, 107, 110, 119, 97 };
            // Each byte b at position i becomes b ^ i ^ 170, and the cast to byte keeps only the
            // low eight bits, so the mask repeats every 256 positions. Worked key: at i = 300 the
            // low byte of i is 44, and 44 ^ 170 = 134, so that byte is XORed with 134. XOR undoes
            // itself, so running this loop a second time would bring back the masked bytes.
            for (int i = 0; i < EncodedBytes.Length; i++) { EncodedBytes[i] = (byte)(EncodedBytes[i] ^ i ^ 170); } }

        /// <summary>
        /// Builds the string for one slot from a slice of the unmasked array and caches it. The
        /// accessors pass all three arguments as constants, so index, offset and length must agree
        /// with the layout of EncodedBytes.
        /// </summary>
        private static string Decode ( int index, int offset, int length ) {
            // Encoding.UTF8 reads the slice as UTF-8, so the string can have fewer chars than
            // length when a character takes several bytes. An invalid byte sequence becomes the
            // replacement character instead of throwing. An offset or length that reaches past the
            // end of the array throws ArgumentOutOfRangeException.
            string value = System.Text.Encoding.UTF8.GetString( EncodedBytes, offset, length );
            // Storing the string lets later calls to the same accessor skip decoding. If two
            // threads miss the same slot at once, both decode it and both store strings with equal
            // content, so the last write wins without changing what callers see. Index must be
            // below 139 or this line throws IndexOutOfRangeException.
            CachedStrings[ index ] = value;
            return value;
        }

        /// <summary>
        /// The ?? operator returns the cached slot when it is non-null and decodes only otherwise.
        /// Slot 0 starts at byte 0 and takes 6 bytes, ending at byte 5.
        /// </summary>
        public static string GetString0 () { return CachedStrings[ 0 ] ?? Decode( 0, 0, 6 ); }
        /// <summary>
        /// Offsets chain: slot 0 covered bytes 0 to 5, so slot 1 starts at 0 + 6 = 6, and its 8
        /// bytes end at 13, which puts slot 2 at 14.
        /// </summary>
        public static string GetString1 () { return CachedStrings[ 1 ] ?? Decode( 1, 6, 8 ); }
        public static string GetString2 () { return CachedStrings[ 2 ] ?? Decode( 2, 14, 5 ); }
        public static string GetString3 () { return CachedStrings[ 3 ] ?? Decode( 3, 19, 7 ); }
        public static string GetString4 () { return CachedStrings[ 4 ] ?? Decode( 4, 26, 7 ); }
        public static string GetString5 () { return CachedStrings[ 5 ] ?? Decode( 5, 33, 7 ); }
        public static string GetString6 () { return CachedStrings[ 6 ] ?? Decode( 6, 40, 3 ); }
        public static string GetString7 () { return CachedStrings[ 7 ] ?? Decode( 7, 43, 7 ); }
        public static string GetString8 () { return CachedStrings[ 8 ] ?? Decode( 8, 50, 6 ); }
        public static string GetString9 () { return CachedStrings[ 9 ] ?? Decode( 9, 56, 6 ); }
        public static string GetString10 () { return CachedStrings[ 10 ] ?? Decode( 10, 62, 3 ); }
        public static string GetString11 () { return CachedStrings[ 11 ] ?? Decode( 11, 65, 6 ); }
        public static string GetString12 () { return CachedStrings[ 12 ] ?? Decode( 12, 71, 6 ); }
        public static string GetString13 () { return CachedStrings[ 13 ] ?? Decode( 13, 77, 6 ); }
        public static string GetString14 () { return CachedStrings[ 14 ] ?? Decode( 14, 83, 6 ); }
        /// <summary>
        /// Slot 15 takes 18 bytes starting at 89 and ends at 106, so the next slice starts at 107.
        /// </summary>
        public static string GetString15 () { return CachedStrings[ 15 ] ?? Decode( 15, 89, 18 ); }
        /// <summary>
        /// A length of zero makes Decode return a string with no characters. That result is not
        /// null, so the slot counts as filled and later calls return it without decoding again.
        /// </summary>
        public static string GetString16 () { return CachedStrings[ 16 ] ?? Decode( 16, 107, 0 ); }
        /// <summary>
        /// Slot 16 used no bytes, so slot 17 starts at the same offset, 107, and covers bytes 107
        /// to 116.
        /// </summary>
        public static string GetString17 () { return CachedStrings[ 17 ] ?? Decode( 17, 107, 10 ); }
        public static string GetString18 () { return CachedStrings[ 18 ] ?? Decode( 18, 117, 7 ); }
        public static string GetString19 () { return CachedStrings[ 19 ] ?? Decode( 19, 124, 21 ); }
        /// <summary>
        /// Slot 19 took 21 bytes starting at 124, so slot 20 begins at 124 + 21 = 145.
        /// </summary>
        public static string GetString20 () { return CachedStrings[ 20 ] ?? Decode( 20, 145, 4 ); }
        public static string GetString21 () { return CachedStrings[ 21 ] ?? Decode( 21, 149, 5 ); }
        public static string GetString22 () { return CachedStrings[ 22 ] ?? Decode( 22, 154, 4 ); }
        public static string GetString23 () { return CachedStrings[ 23 ] ?? Decode( 23, 158, 18 ); }
        public static string GetString24 () { return CachedStrings[ 24 ] ?? Decode( 24, 176, 12 ); }
        public static string GetString25 () { return CachedStrings[ 25 ] ?? Decode( 25, 188, 25 ); }
        public static string GetString26 () { return CachedStrings[ 26 ] ?? Decode( 26, 213, 35 ); }
        public static string GetString27 () { return CachedStrings[ 27 ] ?? Decode( 27, 248, 33 ); }
        public static string GetString28 () { return CachedStrings[ 28 ] ?? Decode( 28, 281, 18 ); }
        public static string GetString29 () { return CachedStrings[ 29 ] ?? Decode( 29, 299, 16 ); }
        public static string GetString30 () { return CachedStrings[ 30 ] ?? Decode( 30, 315, 12 ); }
        /// <summary>
        /// Slot 31 is a single byte at 327. The next accessor starts at 328, one position on.
        /// </summary>
        public static string GetString31 () { return CachedStrings[ 31 ] ?? Decode( 31, 327, 1 ); }
        public static string GetString32 () { return CachedStrings[ 32 ] ?? Decode( 32, 328, 14 ); }
        public static string GetString33 () { return CachedStrings[ 33 ] ?? Decode( 33, 342, 22 ); }
        public static string GetString34 () { return CachedStrings[ 34 ] ?? Decode( 34, 364, 12 ); }
        public static string GetString35 () { return CachedStrings[ 35 ] ?? Decode( 35, 376, 16 ); }
        public static string GetString36 () { return CachedStrings[ 36 ] ?? Decode( 36, 392, 9 ); }
        public static string GetString37 () { return CachedStrings[ 37 ] ?? Decode( 37, 401, 10 ); }
        public static string GetString38 () { return CachedStrings[ 38 ] ?? Decode( 38, 411, 20 ); }
        /// <summary>
        /// Slot 39 covers only bytes 431 to 433, yet it goes through the same cache-then-decode
        /// path as the longest slices.
        /// </summary>
        public static string GetString39 () { return CachedStrings[ 39 ] ?? Decode( 39, 431, 3 ); }
        public static string GetString40 () { return CachedStrings[ 40 ] ?? Decode( 40, 434, 19 ); }
        public static string GetString41 () { return CachedStrings[ 41 ] ?? Decode( 41, 453, 25 ); }
        /// <summary>
        /// Slot 42 spans 77 bytes, from 478 to 554. The mask key depends on position, so each of
        /// these bytes was unmasked with its own key in the loop above.
        /// </summary>
        public static string GetString42 () { return CachedStrings[ 42 ] ?? Decode( 42, 478, 77 ); }
        public static string GetString43 () { return CachedStrings[ 43 ] ?? Decode( 43, 555, 20 ); }
        public static string GetString44 () { return CachedStrings[ 44 ] ?? Decode( 44, 575, 2 ); }
        public static string GetString45 () { return CachedStrings[ 45 ] ?? Decode( 45, 577, 4 ); }
        public static string GetString46 () { return CachedStrings[ 46 ] ?? Decode( 46, 581, 6 ); }
        public static string GetString47 () { return CachedStrings[ 47 ] ?? Decode( 47, 587, 6 ); }
        public static string GetString48 () { return CachedStrings[ 48 ] ?? Decode( 48, 593, 7 ); }
        public static string GetString49 () { return CachedStrings[ 49 ] ?? Decode( 49, 600, 2 ); }
        public static string GetString50 () { return CachedStrings[ 50 ] ?? Decode( 50, 602, 4 ); }
        /// <summary>
        /// Slot 51 is the longest slice at 161 bytes, from 606 to 766. 606 + 161 = 767, which is
        /// where slot 52 begins.
        /// </summary>
        public static string GetString51 () { return CachedStrings[ 51 ] ?? Decode( 51, 606, 161 ); }
        public static string GetString52 () { return CachedStrings[ 52 ] ?? Decode( 52, 767, 44 ); }
        public static string GetString53 () { return CachedStrings[ 53 ] ?? Decode( 53, 811, 16 ); }
        public static string GetString54 () { return CachedStrings[ 54 ] ?? Decode( 54, 827, 14 ); }
        public static string GetString55 () { return CachedStrings[ 55 ] ?? Decode( 55, 841, 16 ); }
        /// <summary>
        /// Slot 56 takes 147 bytes, from 857 to 1003, and 857 + 147 = 1004 gives slot 57's offset.
        /// </summary>
        public static string GetString56 () { return CachedStrings[ 56 ] ?? Decode( 56, 857, 147 ); }
        public static string GetString57 () { return CachedStrings[ 57 ] ?? Decode( 57, 1004, 7 ); }
        public static string GetString58 () { return CachedStrings[ 58 ] ?? Decode( 58, 1011, 6 ); }
        public static string GetString59 () { return CachedStrings[ 59 ] ?? Decode( 59, 1017, 10 ); }
        public static string GetString60 () { return CachedStrings[ 60 ] ?? Decode( 60, 1027, 10 ); }
        public static string GetString61 () { return CachedStrings[ 61 ] ?? Decode( 61, 1037, 7 ); }
        public static string GetString62 () { return CachedStrings[ 62 ] ?? Decode( 62, 1044, 8 ); }
        public static string GetString63 () { return CachedStrings[ 63 ] ?? Decode( 63, 1052, 12 ); }
        public static string GetString64 () { return CachedStrings[ 64 ] ?? Decode( 64, 1064, 12 ); }
        public static string GetString65 () { return CachedStrings[ 65 ] ?? Decode( 65, 1076, 11 ); }
        public static string GetString66 () { return CachedStrings[ 66 ] ?? Decode( 66, 1087, 4 ); }
        public static string GetString67 () { return CachedStrings[ 67 ] ?? Decode( 67, 1091, 3 ); }
        /// <summary>
        /// Slot 68 spans 37 bytes, from 1094 to 1130, so slot 69 begins at 1131.
        /// </summary>
        public static string GetString68 () { return CachedStrings[ 68 ] ?? Decode( 68, 1094, 37 ); }
        public static string GetString69 () { return CachedStrings[ 69 ] ?? Decode( 69, 1131, 8 ); }
        public static string GetString70 () { return CachedStrings[ 70 ] ?? Decode( 70, 1139, 31 ); }
        public static string GetString71 () { return CachedStrings[ 71 ] ?? Decode( 71, 1170, 5 ); }
        public static string GetString72 () { return CachedStrings[ 72 ] ?? Decode( 72, 1175, 3 ); }
        public static string GetString73 () { return CachedStrings[ 73 ] ?? Decode( 73, 1178, 3 ); }
        public static string GetString74 () { return CachedStrings[ 74 ] ?? Decode( 74, 1181, 7 ); }
        public static string GetString75 () { return CachedStrings[ 75 ] ?? Decode( 75, 1188, 7 ); }
        public static string GetString76 () { return CachedStrings[ 76 ] ?? Decode( 76, 1195, 24 ); }
        /// <summary>
        /// Slot 77 covers 35 bytes, from 1219 to 1253, so slot 78 begins at 1254.
        /// </summary>
        public static string GetString77 () { return CachedStrings[ 77 ] ?? Decode( 77, 1219, 35 ); }
        public static string GetString78 () { return CachedStrings[ 78 ] ?? Decode( 78, 1254, 24 ); }
        public static string GetString79 () { return CachedStrings[ 79 ] ?? Decode( 79, 1278, 24 ); }
        public static string GetString80 () { return CachedStrings[ 80 ] ?? Decode( 80, 1302, 27 ); }
        public static string GetString81 () { return CachedStrings[ 81 ] ?? Decode( 81, 1329, 9 ); }
        public static string GetString82 () { return CachedStrings[ 82 ] ?? Decode( 82, 1338, 14 ); }
        public static string GetString83 () { return CachedStrings[ 83 ] ?? Decode( 83, 1352, 4 ); }
        public static string GetString84 () { return CachedStrings[ 84 ] ?? Decode( 84, 1356, 4 ); }
        public static string GetString85 () { return CachedStrings[ 85 ] ?? Decode( 85, 1360, 25 ); }
        public static string GetString86 () { return CachedStrings[ 86 ] ?? Decode( 86, 1385, 18 ); }
        /// <summary>
        /// Slot 87 covers 71 bytes, from 1403 to 1473, so slot 88 starts at 1474.
        /// </summary>
        public static string GetString87 () { return CachedStrings[ 87 ] ?? Decode( 87, 1403, 71 ); }
        public static string GetString88 () { return CachedStrings[ 88 ] ?? Decode( 88, 1474, 8 ); }
        public static string GetString89 () { return CachedStrings[ 89 ] ?? Decode( 89, 1482, 5 ); }
        public static string GetString90 () { return CachedStrings[ 90 ] ?? Decode( 90, 1487, 4 ); }
        public static string GetString91 () { return CachedStrings[ 91 ] ?? Decode( 91, 1491, 20 ); }
        public static string GetString92 () { return CachedStrings[ 92 ] ?? Decode( 92, 1511, 9 ); }
        public static string GetString93 () { return CachedStrings[ 93 ] ?? Decode( 93, 1520, 16 ); }
        public static string GetString94 () { return CachedStrings[ 94 ] ?? Decode( 94, 1536, 13 ); }
        public static string GetString95 () { return CachedStrings[ 95 ] ?? Decode( 95, 1549, 5 ); }
        /// <summary>
        /// Slots 96 to 100 are three bytes each, at 1554, 1557, 1560, 1563 and 1566. Each offset is
        /// three past the one before it.
        /// </summary>
        public static string GetString96 () { return CachedStrings[ 96 ] ?? Decode( 96, 1554, 3 ); }
        public static string GetString97 () { return CachedStrings[ 97 ] ?? Decode( 97, 1557, 3 ); }
        public static string GetString98 () { return CachedStrings[ 98 ] ?? Decode( 98, 1560, 3 ); }
        public static string GetString99 () { return CachedStrings[ 99 ] ?? Decode( 99, 1563, 3 ); }
        public static string GetString100 () { return CachedStrings[ 100 ] ?? Decode( 100, 1566, 3 ); }
        public static string GetString101 () { return CachedStrings[ 101 ] ?? Decode( 101, 1569, 10 ); }
        public static string GetString102 () { return CachedStrings[ 102 ] ?? Decode( 102, 1579, 22 ); }
        public static string GetString103 () { return CachedStrings[ 103 ] ?? Decode( 103, 1601, 52 ); }
        public static string GetString104 () { return CachedStrings[ 104 ] ?? Decode( 104, 1653, 8 ); }
        public static string GetString105 () { return CachedStrings[ 105 ] ?? Decode( 105, 1661, 5 ); }
        public static string GetString106 () { return CachedStrings[ 106 ] ?? Decode( 106, 1666, 9 ); }
        public static string GetString107 () { return CachedStrings[ 107 ] ?? Decode( 107, 1675, 8 ); }
        public static string GetString108 () { return CachedStrings[ 108 ] ?? Decode( 108, 1683, 20 ); }
        /// <summary>
        /// Slot 109 takes 28 bytes, from 1703 to 1730, and the following accessor starts at 1703 +
        /// 28 = 1731.
        /// </summary>
        public static string GetString109 () { return CachedStrings[ 109 ] ?? Decode( 109, 1703, 28 ); }
        public static string GetString110 () { return CachedStrings[ 110 ] ?? Decode( 110, 1731, 8 ); }
        public static string GetString111 () { return CachedStrings[ 111 ] ?? Decode( 111, 1739, 9 ); }
        public static string GetString112 () { return CachedStrings[ 112 ] ?? Decode( 112, 1748, 10 ); }
        public static string GetString113 () { return CachedStrings[ 113 ] ?? Decode( 113, 1758, 20 ); }
        public static string GetString114 () { return CachedStrings[ 114 ] ?? Decode( 114, 1778, 3 ); }
        public static string GetString115 () { return CachedStrings[ 115 ] ?? Decode( 115, 1781, 6 ); }
        public static string GetString116 () { return CachedStrings[ 116 ] ?? Decode( 116, 1787, 4 ); }
        public static string GetString117 () { return CachedStrings[ 117 ] ?? Decode( 117, 1791, 4 ); }
        /// <summary>
        /// Slot 118 covers 14 bytes, from 1795 to 1808, so slot 119 starts at 1809.
        /// </summary>
        public static string GetString118 () { return CachedStrings[ 118 ] ?? Decode( 118, 1795, 14 ); }
        public static string GetString119 () { return CachedStrings[ 119 ] ?? Decode( 119, 1809, 7 ); }
        public static string GetString120 () { return CachedStrings[ 120 ] ?? Decode( 120, 1816, 4 ); }
        public static string GetString121 () { return CachedStrings[ 121 ] ?? Decode( 121, 1820, 4 ); }
        public static string GetString122 () { return CachedStrings[ 122 ] ?? Decode( 122, 1824, 8 ); }
        public static string GetString123 () { return CachedStrings[ 123 ] ?? Decode( 123, 1832, 3 ); }
        public static string GetString124 () { return CachedStrings[ 124 ] ?? Decode( 124, 1835, 3 ); }
        public static string GetString125 () { return CachedStrings[ 125 ] ?? Decode( 125, 1838, 6 ); }
        public static string GetString126 () { return CachedStrings[ 126 ] ?? Decode( 126, 1844, 6 ); }
        /// <summary>
        /// Slot 127 is a single byte at 1850. A one-byte slice always yields exactly one character:
        /// a byte below 128 maps to one character, and a lone higher byte is an incomplete sequence
        /// that becomes one replacement character.
        /// </summary>
        public static string GetString127 () { return CachedStrings[ 127 ] ?? Decode( 127, 1850, 1 ); }
        public static string GetString128 () { return CachedStrings[ 128 ] ?? Decode( 128, 1851, 13 ); }
        public static string GetString129 () { return CachedStrings[ 129 ] ?? Decode( 129, 1864, 8 ); }
        public static string GetString130 () { return CachedStrings[ 130 ] ?? Decode( 130, 1872, 14 ); }
        public static string GetString131 () { return CachedStrings[ 131 ] ?? Decode( 131, 1886, 7 ); }
        public static string GetString132 () { return CachedStrings[ 132 ] ?? Decode( 132, 1893, 10 ); }
        /// <summary>
        /// Slot 133 takes 13 bytes, from 1903 to 1915, and slot 134 follows at 1916.
        /// </summary>
        public static string GetString133 () { return CachedStrings[ 133 ] ?? Decode( 133, 1903, 13 ); }
        public static string GetString134 () { return CachedStrings[ 134 ] ?? Decode( 134, 1916, 12 ); }
        public static string GetString135 () { return CachedStrings[ 135 ] ?? Decode( 135, 1928, 10 ); }
        public static string GetString136 () { return CachedStrings[ 136 ] ?? Decode( 136, 1938, 11 ); }
        public static string GetString137 () { return CachedStrings[ 137 ] ?? Decode( 137, 1949, 9 ); }
        /// <summary>
        /// Slot 138 is the last, 20 bytes from 1958 to 1977, so the unmasked table must hold at
        /// least 1978 bytes and the cache needs all 139 slots. A new string needs a larger cache
        /// array, bytes added at the end of the table, and an accessor whose offset is 1978.
        /// </summary>
        public static string GetString138 () { return CachedStrings[ 138 ] ?? Decode( 138, 1958, 20 ); }
    }
}
