/*
 * Builds a request that adds a list of user ids to the group named by GroupMoniker.
 * SerializeInternal writes an Int32 count, then each id as a UTF-8 string, then the moniker, then
 * the ClientMessageBase fields. DeserializeInternal reads the same fields in the same order, so
 * the two methods must change together. Validate checks the count, each id and the moniker against
 * the limits below.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RaldeNor.Extensions;

namespace RaldeNor.Model.Messages.Client
{
    /// <summary>
    /// Assigns users to the sender's personal group (as defined via the group moniker).
    /// </summary>
    public class ClientAddUsersToPersonalGroupRequest : ClientMessageBase
    {
        #region Begin: Configuration
        // Personal group operations

        private readonly int _maxUserCount = 512;
        /// <summary>
        /// Limits used only by Validate: each id may be up to 256 characters and the moniker up to
        /// 64, counted with string.Length.
        /// </summary>
        private readonly int _maxUniqueUserIdLength = 256;
        private readonly int _maxGroupNameLength = 64;
        #endregion End: Configuration

        public List<string> OtherUserIds { get; set; } = new List<string>();

        public string GroupMoniker { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            // The count prefix tells DeserializeInternal how many strings to read back; for
            // example, two ids write 2 followed by two strings.
            writer.Write(OtherUserIds.Count);
            foreach (var userId in OtherUserIds)
            {
                writer.Write(userId, Encoding.UTF8, false);
            }
            writer.Write(GroupMoniker, Encoding.UTF8, false);
            // The base fields follow the moniker, so a reader must consume them last.
            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            // Clearing first stops ids from an earlier read or an earlier caller from mixing into
            // the list that is read now.
            OtherUserIds.Clear();
            var userCount = reader.ReadInt32();
            for (var i = 0; i < userCount; i++)
            {
                OtherUserIds.Add(reader.ReadString(Encoding.UTF8, false));
            }
            GroupMoniker = reader.ReadString(Encoding.UTF8, false);
            base.DeserializeInternal(reader);
        }

        public override void Validate()
        {
            // Validate the add users request
            if (OtherUserIds.Count > _maxUserCount)
            {
                throw new ArgumentException($"Number of user ids must not exceed {_maxUserCount}");
            }
            // Together with the check above, the count must be from 1 to 512; an empty list fails
            // here.
            if (OtherUserIds.Count == 0)
            {
                throw new ArgumentException("At least one unique user id/display id must be provided");
            }
            // This runs before the length test below, so that test never reads Length on a null
            // entry.
            if (OtherUserIds.Any(string.IsNullOrEmpty))
            {
                throw new ArgumentException("Unique user ids/display ids must not be empty");
            }
            if (OtherUserIds.Any(id => id.Length > _maxUniqueUserIdLength))
            {
                throw new ArgumentException($"A unique user id/display id must not exceed {_maxUniqueUserIdLength} characters");
            }
            if (string.IsNullOrEmpty(GroupMoniker))
            {
                throw new ArgumentException("A unique user id/display id and group moniker must be provided");
            }
            // This is reached only with a non-empty moniker: 64 characters pass and 65 fail.
            if (GroupMoniker.Length > _maxGroupNameLength)
            {
                throw new ArgumentException($"The group moniker must not exceed {_maxGroupNameLength} characters");
            }
            base.Validate();
        }
    }
}
