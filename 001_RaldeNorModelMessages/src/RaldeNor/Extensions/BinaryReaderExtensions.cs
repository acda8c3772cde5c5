/*
 * Reads values back from a BinaryReader as strings that carry a 4-byte Int32 length prefix
 * followed by that many bytes, the layout written by the matching BinaryWriter extension. Version,
 * GUID, enum and DateTime values are each read as a UTF-8 string and then parsed. On a seekable
 * stream, a declared length that runs past the end is cut down to the bytes that remain.
 */
using System.IO;
using System.Text;
using System;
using RaldeNor.Model.CustomTypes;

namespace RaldeNor.Extensions
{
    public static class BinaryReaderExtensions
    {
        /// <summary>
        /// When base64Encode is true, the stored bytes are base64 text. That text is decoded to raw
        /// bytes, which are then turned into a string with the same encoding, reversing the
        /// writer's base64Decode path.
        /// </summary>
        public static string ReadString( this BinaryReader self, Encoding encoding, bool base64Encode = false)
        {
            var bytes = ReadPrefixedBytes(self);
            if(base64Encode)
            {
                return encoding.GetString(Convert.FromBase64String(encoding.GetString(bytes)));
            }
            return encoding.GetString(bytes);
        }

        private static byte[] ReadPrefixedBytes( BinaryReader self )
        {
            var length = self.ReadInt32();
            var stream = self.BaseStream;
            // Example of the clamp: a prefix of 100 with 40 bytes left reads 40 bytes. On a
            // non-seekable stream there is no clamp, and ReadBytes simply returns fewer bytes at
            // the end of the stream.
            if(length > 0 && stream.CanSeek)
            {
                var remaining = stream.Length - stream.Position;
                if(length > remaining)
                {
                    length = (int)Math.Max(0L, remaining);
                }
            }
            return self.ReadBytes(length);
        }

        public static RaldeNor.Model.CustomTypes.Version ReadCustomVersion( this BinaryReader self )
        {
            var versionString = self.ReadString(Encoding.UTF8);
            return new RaldeNor.Model.CustomTypes.Version( versionString );
        }

        public static Guid ReadGuid( this BinaryReader self )
        {
            var guidString = self.ReadString(Encoding.UTF8);
            return Guid.Parse( guidString );
        }

        public static T ReadEnum<T>( this BinaryReader self ) where T : Enum
        {
            var enumString = self.ReadString(Encoding.UTF8);
            return (T)Enum.Parse(typeof(T), enumString);
        }

        public static DateTime ReadDateTime( this BinaryReader self )
        {
            var encoded = self.ReadString(Encoding.UTF8);
            DateTime time;
            try
            {
                // The pattern must match the writer's format exactly, and the parsed value is
                // converted to UTC.
                time = DateTime.ParseExact(encoded, "yyyy-MM-ddTHH:mm:ss zzz", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal );
                time = time.ToUniversalTime();
            }
            catch(Exception)
            {
                // Any parse failure returns this fixed value instead of throwing, so callers can't
                // tell bad input from a real timestamp.
                time = DateTime.Parse("2050-01-01");
            }
            return time;
        }
    }
}
