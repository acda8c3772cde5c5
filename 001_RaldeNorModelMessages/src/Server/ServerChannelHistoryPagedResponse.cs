/*
 * Puts a next-page key ahead of the channel history body.
 */
using System;
using System.IO;
using RaldeNor.Extensions;

namespace RaldeNor.Model.Messages.Server {
    public class ServerChannelHistoryPagedResponse : ServerChannelHistoryResponse {
        public Guid? NextPageKey { get; set; }

        protected override void SerializeInternal(BinaryWriter writer) {
            // A missing key is encoded as Guid.Empty. The reader leaves NextPageKey unset when it
            // reads Guid.Empty, which maps it back to null.
            writer.Write(NextPageKey ?? Guid.Empty);
            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader) {
            var nextPageKey = reader.ReadGuid();
            if (nextPageKey != Guid.Empty)
                NextPageKey = nextPageKey;

            base.DeserializeInternal(reader);
        }
    }
}
