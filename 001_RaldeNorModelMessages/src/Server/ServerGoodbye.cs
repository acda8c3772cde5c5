/*
 * Carries a reconnect flag and a reason string ahead of the base body.
 */
using System.IO;

namespace RaldeNor.Model.Messages.Server {
    public class ServerGoodbye : MessageBase {
        public bool AllowAutoReconnect { get; set; }
        public string Reason { get; set; }

        protected override void DeserializeInternal(BinaryReader reader) {
            AllowAutoReconnect = reader.ReadBoolean();
            // Uses the plain ReadString rather than the UTF-8 overloads the other messages use.
            Reason = reader.ReadString();
            base.DeserializeInternal(reader);
        }

        protected override void SerializeInternal(BinaryWriter writer) {
            writer.Write(AllowAutoReconnect);
            // Reason must not be null, because BinaryWriter.Write(string) throws
            // ArgumentNullException on null.
            writer.Write(Reason);
            base.SerializeInternal(writer);
        }
    }
}
