/*
 * Loads one embedded resource into a shared byte array on first use, then serves typed reads from
 * it by byte offset. The scalar readers decode a value in place at the given offset, while
 * ReadInto expects a length prefix there and copies the bytes after it into an array the caller
 * supplies. Each offset a caller passes must point at data laid out for the reader it uses.
 */
using System;
namespace App.Imaging {
    using System;
    
    internal class PackedData {
        
        internal static readonly byte[] Data;
        
        internal readonly int BaseOffset;
        
        /// <summary>
        ///    Initializes static members of the <see cref="PackedData" /> class.
        /// </summary>
        static PackedData() {
            if ((Data == null)) {
                string output;
                const string constant0 = "RmlnckNvbGxhZ2Ul";
                byte[] nameBytes = System.Convert.FromBase64String(constant0);
                output = System.Text.Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
                // The resource name comes from the constant above; the stream goes to
                // ResourceReader.DecodeResource, and its result is the array every reader indexes.
                System.IO.Stream manifestResourceStream = typeof(PackedData).Assembly.GetManifestResourceStream(output);
                Data = ResourceReader.DecodeResource(0, manifestResourceStream);
            }
        }
        
        /// <summary>
        ///    Initializes a new instance of the <see cref="PackedData" /> class.
        /// </summary>
        public PackedData() {
        }
        internal static int ReadInt(int offset) {
            // BitConverter reads in machine byte order and throws if fewer than four bytes remain
            // after offset; the long and double readers need eight.
            return System.BitConverter.ToInt32(Data, offset);
        }
        internal static long ReadLong(int offset) {
            return System.BitConverter.ToInt64(Data, offset);
        }
        internal static float ReadFloat(int offset) {
            return System.BitConverter.ToSingle(Data, offset);
        }
        internal static double ReadDouble(int offset) {
            return System.BitConverter.ToDouble(Data, offset);
        }
        internal static void ReadInto(System.Array target, int offset) {
            // Get the length of the array that was used to initialize the field.
            int length = 0;
            // With the high bit clear the first byte is itself the length, 0 to 127; for example
            // 0x05 gives five bytes starting at offset + 1.
            if (((Data[offset] & 128) 
                        == 0)) {
                length = Data[offset];
                offset = (offset + 1);
            }
            else {
                // High bit set and bit 6 clear: the first byte without its top bit and the next
                // byte form a big-endian length, so 0x81 0x02 gives 258 with data at offset + 2.
                if (((Data[offset] & 64) 
                            == 0)) {
                    length = ((Data[offset] & -129) 
                                << 8);
                    length = (length 
                                | Data[(offset + 1)]);
                    offset = (offset + 2);
                }
                else {
                    // Both top bits set: they are masked off and four bytes form the length, with
                    // data at offset + 4.
                    length = ((Data[offset] & -193) 
                                << 24);
                    length = (length 
                                | (Data[(offset + 1)] 
                                    << 16));
                    length = (length 
                                | (Data[(offset + 2)] 
                                    << 8));
                    length = (length 
                                | Data[(offset + 3)]);
                    offset = (offset + 4);
                }
            }
            if ((length < 1)) {
                return;
            }
            // BlockCopy counts bytes, so target must be a primitive array with room for length
            // bytes; a zero length leaves target untouched.
            System.Buffer.BlockCopy(Data, offset, target, 0, length);
        }
    }
}
