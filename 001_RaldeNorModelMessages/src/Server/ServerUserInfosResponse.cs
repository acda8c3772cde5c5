/*
 * Returns a list of user infos as an Int32 count followed by each UserInfo's own form. Success and
 * Reason come first only when ApiVersion is below 1.7, and the ServerResponseMessageBase header
 * follows.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using RaldeNor.Extensions;
using RaldeNor.Model.CustomTypes;

namespace RaldeNor.Model.Messages.Server
{
    public class ServerUserInfosResponse : ServerResponseMessageBase
    {
        public string Reason { get; set; }
        private readonly List<UserInfo> _userInfos = new List<UserInfo>();
        public List<UserInfo> UserInfos => _userInfos;

        protected override void SerializeInternal(BinaryWriter writer)
        {
            if (ApiVersion < new Version(1, 7))
            {
                // Success is the inherited base property, so at 1.5 or later but below 1.7 it
                // appears both here and in the header.
                writer.Write(Success);
                writer.Write(Reason ?? string.Empty, Encoding.UTF8);
            }

            writer.Write(UserInfos.Count);
            foreach (var userInfo in UserInfos)
            {
                userInfo.Serialize(writer);
            }

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            if (ApiVersion < new Version(1, 7))
            {
                Success = reader.ReadBoolean();
                Reason = reader.ReadString(Encoding.UTF8);
            }

            // Each item is a fresh UserInfo appended to UserInfos; a count of zero or less reads
            // none.
            var itemCount = reader.ReadInt32();
            for (var i = 0; i < itemCount; i++)
            {
                var userInfo = new UserInfo();
                userInfo.Deserialize(reader);
                UserInfos.Add(userInfo);
            }

            base.DeserializeInternal(reader);
        }
    }
}
