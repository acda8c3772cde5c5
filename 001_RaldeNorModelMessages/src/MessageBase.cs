/*
 * Base for binary wire messages. Serialize writes the API version and then the subclass body from
 * SerializeInternal. Deserialize reads the version back first, so subclasses can gate each field
 * on the sender's version instead of the local SupportedApiVersion.
 */
using System;
using System.IO;
using RaldeNor.Extensions;
using Version = RaldeNor.Model.CustomTypes.Version;

namespace RaldeNor.Model.Messages {
    [Serializable]
    public class MessageBase {
        public static readonly Version SupportedApiVersion = new Version(1, 7);
        public Version ApiVersion { get; private set; }

        public MessageBase() : this(SupportedApiVersion) { }

        protected MessageBase(Version apiVersion) {
            ApiVersion = apiVersion;
        }

        public void Serialize(BinaryWriter writer) {
            writer.Write(ApiVersion);
            SerializeInternal(writer);
        }

        /// <summary>
        /// ApiVersion must be assigned before DeserializeInternal runs, because subclass reads
        /// branch on it.
        /// </summary>
        public void Deserialize(BinaryReader reader) {
            ApiVersion = reader.ReadCustomVersion();
            DeserializeInternal(reader);
        }

        protected virtual void SerializeInternal(BinaryWriter writer) { }
        protected virtual void DeserializeInternal(BinaryReader reader) { }

        public virtual void Validate() { }
    }
}
