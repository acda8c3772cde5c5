/*
 * Asks for a user's info by display id and, from API 1.5 on, by a group moniker. Null strings are
 * sent as empty ones.
 */
using System.Text;
using System.IO;
using RaldeNor.Extensions;
using RaldeNor.Model.Enums;
using RaldeNor.Model.CustomTypes;

namespace RaldeNor.Model.Messages.Client
{
    public class ClientUserInfoRequest : ClientMessageBase
    {
        public string UserDisplayId { get; set; }
        public string GroupMoniker { get; set; }

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(UserDisplayId ?? "", Encoding.UTF8, false);
            // ApiVersion is compared directly with a string here. Both methods gate the moniker on
            // this same test, so writer and reader layouts match.
            if (ApiVersion >= "1.5")
            {
                writer.Write(GroupMoniker ?? "", Encoding.UTF8, false);
            }
            
            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            UserDisplayId = reader.ReadString(Encoding.UTF8, false);
            if (ApiVersion >= "1.5")
            {
                GroupMoniker = reader.ReadString(Encoding.UTF8, false);
            }

            base.DeserializeInternal(reader);
        }
    }
}
