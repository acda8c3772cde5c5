/*
 * Reports client user info: a unique id and username, plus asset version, runtime platform,
 * runtime version, runtime mode and system language from API 1.4 on. Strings use BinaryWriter's
 * built-in length-prefixed format. Nulls in the optional fields go out as empty strings, and peers
 * below 1.4 carry only the first two fields.
 */
using System;
using System.IO;
using RaldeNor.Extensions;
using RaldeNor.Model.Enums;
using RaldeNor.Model.CustomTypes;
using Version = RaldeNor.Model.CustomTypes.Version;

namespace RaldeNor.Model.Messages.Client
{
    public class ClientUserInfoResponse : ClientMessageBase
    {
        private readonly int _maxUniqueUserIdLength = 256;

        public string UniqueUserId { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// A new instance starts with a fixed version string. Deserialization overwrites it with
        /// the stream value or, for older peers, with "undefined".
        /// </summary>
        public string AssetVersion { get; set; } = "1.20.0";
        public string RuntimePlatform { get; set; }
        public string RuntimeVersion { get; set; }
        public string RuntimeMode { get; set; }
        public string SystemLanguage { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(UniqueUserId);
            writer.Write(Username ?? string.Empty);
            if (ApiVersion >= new Version(1, 4))
            {
                writer.Write(AssetVersion ?? string.Empty);
                writer.Write(RuntimePlatform ?? string.Empty);
                writer.Write(RuntimeVersion ?? string.Empty);
                writer.Write(RuntimeMode ?? string.Empty);
                writer.Write(SystemLanguage ?? string.Empty);
            }

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            UniqueUserId = reader.ReadString();
            Username = reader.ReadString();
            if(ApiVersion >= new Version(1, 4))
            {
                AssetVersion = reader.ReadString();
                RuntimePlatform = reader.ReadString();
                RuntimeVersion = reader.ReadString();
                RuntimeMode = reader.ReadString();
                SystemLanguage = reader.ReadString();
            }
            else
            {
                // Below 1.4 no asset version is on the wire, so a marker value replaces the
                // default set by the property initializer. The other runtime fields keep whatever
                // they held.
                AssetVersion = "undefined";
            }

            base.DeserializeInternal(reader);
        }

        public override void Validate()
        {
            if(string.IsNullOrWhiteSpace(UniqueUserId))
            {
                throw new ArgumentException($"UniqueUserId must be set.");
            }
            if (UniqueUserId.Length > _maxUniqueUserIdLength)
            {
                throw new ArgumentException($"Unique user id must not exceed {_maxUniqueUserIdLength} characters");
            }

            base.Validate();
        }
    }
}
