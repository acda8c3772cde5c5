/*
 * Requests a username change. The name is written in BinaryWriter's own length-prefixed string
 * format rather than through the UTF-8 extension overload used by the other messages.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace RaldeNor.Model.Messages.Client
{
    public class ClientSetUsernameRequest : ClientMessageBase
    {
        public string Username { get; set; }
        /// <summary>
        /// Allows 3 to 25 characters, each a Unicode letter, a hyphen or a decimal digit, anchored
        /// at both ends; for example "ab" and "a b c" fail while "Rald-3" passes.
        /// </summary>
        private Regex _validUsernameRegex = new Regex(@"^([\p{L}\-\d]){3,25}$");

        protected override void SerializeInternal(BinaryWriter writer)
        {
            writer.Write(Username);
            base.SerializeInternal(writer);
        }

        protected override void DeserializeInternal(BinaryReader reader)
        {
            Username = reader.ReadString();
            base.DeserializeInternal(reader);
        }

        public override void Validate()
        {
            if (string.IsNullOrEmpty(Username))
            {
                throw new ArgumentException("Invalid username. Username cannot be empty.");
            }

            if (!_validUsernameRegex.IsMatch(Username))
            {
                throw new ArgumentException(
                    @"Invalid username. Username must conform to regular expression: ^([\p{L}\-\d]){3,25}$");
            }

            base.Validate();
        }
    }
}
