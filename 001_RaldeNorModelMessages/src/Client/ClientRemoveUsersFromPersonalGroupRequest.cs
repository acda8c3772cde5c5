/*
 * Asks to remove a list of user ids from a personal group named by its moniker. On the wire the
 * message is a 32-bit count, that many UTF-8 user id strings, then the moniker, followed by the
 * base class fields. Deserialization reads them back in the same order. Validate enforces the
 * count, per-id and moniker limits before the base checks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using RaldeNor.Extensions;
using RaldeNor.Model.Enums;
using System.Linq;

namespace RaldeNor.Model.Messages.Client
{
    public class ClientRemoveUsersFromPersonalGroupRequest : ClientMessageBase
    {
        public List<string> OtherUserIds => _otherUserIds;

        private readonly int _maxUserCount = 512;
        private readonly int _maxUniqueUserIdLength = 256;
        private readonly int _maxGroupNameLength = 64;

        /// <summary>
        /// Backing list exposed through OtherUserIds. It has no setter, so callers fill it in
        /// place, and deserialization clears it before reading.
        /// </summary>
        private List<string> _otherUserIds = new List<string>();
        public string GroupMoniker { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(OtherUserIds.Count);
            foreach (var userId in OtherUserIds)
            {
                writer.Write(userId, Encoding.UTF8, false);
            }
            writer.Write(GroupMoniker, Encoding.UTF8, false);

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            OtherUserIds.Clear();
            var userCount = reader.ReadInt32();
            // The count is checked before the loop, so a negative or oversized value, say 600
            // against the 512 limit, fails at once instead of driving hundreds of string reads.
            if (userCount < 0 || userCount > _maxUserCount)
            {
                throw new InvalidDataException($"Number of user ids must be between 0 and {_maxUserCount}");
            }
            for (var i = 0; i < userCount; ++i)
            {
                OtherUserIds.Add(reader.ReadString(Encoding.UTF8, false));
            }

            GroupMoniker = reader.ReadString(Encoding.UTF8, false);

            base.DeserializeInternal(reader);
        }

        public override void Validate()
        {
            // Checks run in order and stop at the first failure: too many ids, no ids, any empty
            // id, any id over 256 characters, then a missing or over-64-character moniker.
            if (OtherUserIds.Count > _maxUserCount)
            {
                throw new ArgumentException($"Number of user ids must not exceed {_maxUserCount}");
            }
            else if (OtherUserIds.Count == 0)
            {
                throw new ArgumentException($"At least one unique user id/display id must be provided");
            }
            else if (OtherUserIds.Any(string.IsNullOrEmpty))
            {
                throw new ArgumentException($"Unique user ids/display ids must not be empty");
            }
            else if (OtherUserIds.Any(id => id.Length > _maxUniqueUserIdLength))
            {
                throw new ArgumentException($"A unique user id/display id must not exceed {_maxUniqueUserIdLength} characters");
            }
            else if (string.IsNullOrEmpty(GroupMoniker))
            {
                throw new ArgumentException($"A unique user id/display id and group moniker must be provided");
            }
            else if (GroupMoniker.Length > _maxGroupNameLength)
            {
                throw new ArgumentException($"The group moniker must not exceed {_maxGroupNameLength} characters");
            }

            base.Validate();
        }
    }
}
