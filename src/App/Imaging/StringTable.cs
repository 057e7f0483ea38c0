/*
 * Resolves numeric offsets into strings held in one embedded resource, loaded into a shared byte
 * array on first use. Each string is a length prefix followed by UTF-8 bytes, and GetString
 * decodes the prefix and then the text.
 */
using System;
namespace App.Imaging {
    using System;
    
    internal class StringTable {
        
        internal static readonly byte[] Data;
        
        /// <summary>
        ///    Initializes static members of the <see cref="StringTable" /> class.
        /// </summary>
        static StringTable() {
            if ((Data == null)) {
                string output;
                const string constant0 = "RmlnckNvbGxhZ2Uk";
                byte[] nameBytes = System.Convert.FromBase64String(constant0);
                output = System.Text.Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
                System.IO.Stream manifestResourceStream = typeof(StringTable).Assembly.GetManifestResourceStream(output);
                Data = ResourceReader.DecodeResource(0, manifestResourceStream);
            }
        }
        
        /// <summary>
        ///    Initializes a new instance of the <see cref="StringTable" /> class.
        /// </summary>
        public StringTable() {
        }
        internal static string GetString(int offset) {
            int length = 0;
            // The prefix takes one, two or four bytes, chosen by the top two bits of the first
            // byte; e.g. 0x03 means three text bytes at offset + 1, and 0xC0 0x00 0x01 0x00 means
            // 256 bytes at offset + 4.
            if (((Data[offset] & 128) 
                        == 0)) {
                length = Data[offset];
                offset = (offset + 1);
            }
            else {
                if (((Data[offset] & 64) 
                            == 0)) {
                    length = ((Data[offset] & -129) 
                                << 8);
                    length = (length 
                                | Data[(offset + 1)]);
                    offset = (offset + 2);
                }
                else {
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
                // A zero length returns the empty string without reading further.
                return string.Empty;
            }
            string text = System.Text.Encoding.UTF8.GetString(Data, offset, length);
            // Interning makes repeated lookups of the same text share one string instance.
            return string.Intern(text);
        }
    }
}
