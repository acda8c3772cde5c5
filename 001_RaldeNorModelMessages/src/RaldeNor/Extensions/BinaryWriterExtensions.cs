/*
 * Writes strings as a 4-byte Int32 byte count followed by the encoded bytes, the layout the
 * BinaryReader extensions read back. Version, GUID, enum and DateTime values are turned into
 * strings and written as UTF-8 in that same layout.
 */
using System;
using System.IO;
using System.Text;
using RaldeNor.Model.CustomTypes;

namespace RaldeNor.Extensions
{
    public static class BinaryWriterExtensions
    {
        /// <summary>
        /// With base64Decode set, the data is encoded, turned into base64 text, and that text is
        /// encoded again. The prefix therefore counts the base64 length: "abc" in UTF-8 is 3 bytes,
        /// becomes "YWJj", and is written as 4.
        /// </summary>
        public static void Write(this BinaryWriter self,  string data, Encoding encoding, bool base64Decode = false)
        {
            if(base64Decode)
            {
                var encoded = Convert.ToBase64String(encoding.GetBytes(data));
                var encodedBytes = encoding.GetBytes(encoded);

                // This resolves to BinaryWriter's own Write(int), which writes a fixed 4-byte
                // prefix rather than a 7-bit encoded one.
                self.Write(encodedBytes.Length);
                self.Write(encodedBytes);
            }
            else
            {
                var bytes = encoding.GetBytes(data);
                self.Write(bytes.Length);
                self.Write(bytes);
            }
        }

        public static void Write( this BinaryWriter self, RaldeNor.Model.CustomTypes.Version version ) 
            => self.Write(version.ToString(), Encoding.UTF8);

        public static void Write( this BinaryWriter self, Guid id )
        {
            self.Write(id.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Enums go out by name through ToString, and the reader turns them back with Enum.Parse,
        /// so renaming a member breaks reading of data already written.
        /// </summary>
        public static void Write<T>( this BinaryWriter self, T value ) where T : Enum
        {
            self.Write(value.ToString(), Encoding.UTF8);
        }

        public static void Write( this BinaryWriter self, DateTime time )
        {
            // The format string must stay identical to the one in ReadDateTime's ParseExact, or
            // reads fall back to the default date.
            self.Write(time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss zzz", System.Globalization.CultureInfo.InvariantCulture), Encoding.UTF8);
        }
    }   
}
