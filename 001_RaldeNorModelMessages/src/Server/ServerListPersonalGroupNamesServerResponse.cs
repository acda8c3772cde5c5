/*
 * Lists personal group names as an Int32 count followed by one UTF-8 string per name, then the
 * shared response header from ServerResponseMessageBase.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using RaldeNor.Extensions;

namespace RaldeNor.Model.Messages.Server
{
    public class ServerListPersonalGroupNamesServerResponse : ServerResponseMessageBase
    {
        private readonly List<string> _groups = new List<string>();
        public List<string> Groups => _groups;

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(Groups.Count);
            foreach (var group in Groups)
            {
                writer.Write(group, Encoding.UTF8);
            }

            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            // Clearing first means a reused instance holds only the names just read; a count of
            // zero or less leaves the list empty.
            Groups.Clear();
            var groupCount = reader.ReadInt32();
            for (int i = 0; i < groupCount; i++)
            {
                Groups.Add(reader.ReadString(Encoding.UTF8));
            }

            base.DeserializeInternal(reader);
        }
    }
}
