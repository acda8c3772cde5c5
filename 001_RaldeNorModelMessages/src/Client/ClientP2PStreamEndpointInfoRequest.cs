/*
 * Sends a peer-to-peer stream endpoint candidate to a named recipient. The recipient, candidate
 * and SdpMid go out as UTF-8 strings, then the line index as an Int32, then the base fields.
 * DeserializeInternal reads them back in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using RaldeNor.Extensions;

namespace RaldeNor.Model.Messages.Client
{
    public class ClientP2PStreamEndpointInfoRequest : ClientMessageBase
    {
        public string Recipient { get; set; }
        public string Candidate { get; set; }
        public string SdpMid { get; set; }
        public int? SdpMLineIndex { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(Recipient, Encoding.UTF8, false);
            writer.Write(Candidate, Encoding.UTF8, false);
            writer.Write(SdpMid, Encoding.UTF8, false);
            // A null index is sent as 0, so the receiver cannot tell an unset index from 0.
            writer.Write(SdpMLineIndex.GetValueOrDefault());

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            Recipient = reader.ReadString(Encoding.UTF8, false);
            Candidate = reader.ReadString(Encoding.UTF8, false);
            SdpMid = reader.ReadString(Encoding.UTF8, false);
            // After reading, SdpMLineIndex always has a value, even when the sender's value was
            // null.
            SdpMLineIndex = reader.ReadInt32();

            base.DeserializeInternal(reader);
        }

        public override void Validate()
        {
            // All three strings must be non-empty; SdpMLineIndex is not checked.
            if (string.IsNullOrEmpty(Recipient) || string.IsNullOrEmpty(Candidate) || string.IsNullOrEmpty(SdpMid))
            {
                throw new ArgumentException("Cannot send client chat message without valid channel name or payload.");
            }

            base.Validate();
        }
    }
}
