/*
 * Exercises the model's Version type, the EventType flag helpers, the BinaryWriter and
 * BinaryReader extensions and an exception helper. Each test class stands alone. BinaryFormatTests
 * writes values with the extensions into a memory buffer, then reads them back from a fresh
 * stream, so the reader sees exactly the bytes that were written.
 */
using System;
using System.IO;
using System.Text;
using RaldeNor.Extensions;
using RaldeNor.Helpers;
using RaldeNor.Model.Enums;
using RaldeNor.Model.Messages.Client;
using Xunit;
using Version = RaldeNor.Model.CustomTypes.Version;

namespace RaldeNor.Model.Messages.Tests
{
    public class VersionTests
    {
        /// <summary>
        /// Missing fields are padded with zero, so "2" becomes "2.0.0". The empty part in "1..2" is
        /// skipped rather than read as zero, giving "1.2.0".
        /// </summary>
        [Theory]
        [InlineData("2", "2.0.0")]
        [InlineData("1.2.3", "1.2.3")]
        [InlineData("1..2", "1.2.0")]
        public void VersionParses(string text, string expected) => Assert.Equal(expected, new Version(text).ToString());

        /// <summary>
        /// Non-numeric parts are refused, and so is a fourth field, with ArgumentException.
        /// </summary>
        [Theory]
        [InlineData("a.b")]
        [InlineData("1.2.3.4")]
        public void BadVersionTextIsRefused(string text) => Assert.Throws<ArgumentException>(() => new Version(text));

        /// <summary>
        /// "0.10" against "0.8" gives 1, so fields compare as numbers, not as text. "1.2" equals
        /// "1.2.0" because the missing patch counts as zero.
        /// </summary>
        [Theory]
        [InlineData("2.0.0", "1.9.9", 1)]
        [InlineData("0.10", "0.8", 1)]
        [InlineData("1.2", "1.2.0", 0)]
        [InlineData("1.2.3", "1.3.0", -1)]
        public void VersionsCompareFieldByField(string left, string right, int sign)
        {
            var (a, b) = (new Version(left), new Version(right));
            // The last item compares a Version with a plain string, and it must agree with a >= b.
            Assert.Equal((sign > 0, sign < 0, sign >= 0, sign >= 0), (a > b, a < b, a >= b, a >= right));
        }

        /// <summary>
        /// The patch field 7 is dropped and only major and minor appear, each behind an underscore.
        /// </summary>
        [Fact]
        public void SignalRSuffixKeepsMajorAndMinor() => Assert.Equal("_1_2", new Version("1.2.7").AsSignalRMethodSuffix());
    }

    public class EventTypeTests
    {
        /// <summary>
        /// User kinds match other user kinds and channel kinds match only channel kinds.
        /// ChannelMetadataUpdated and PersonalGroupMembershipUpdated do not match.
        /// </summary>
        [Theory]
        [InlineData(EventType.UserStatusUpdated, EventType.UsernameUpdated, true)]
        [InlineData(EventType.UserMetadataUpdated, EventType.ChannelMetadataUpdated, false)]
        [InlineData(EventType.ChannelMetadataUpdated, EventType.PersonalGroupMembershipUpdated, false)]
        [InlineData(EventType.ChannelMetadataUpdated, EventType.ChannelMetadataUpdated, true)]
        public void KindsShareATargetOnlyWithinTheirGroup(EventType a, EventType b, bool same) => Assert.Equal(same, a.AreSameTargetType(b));

        [Fact]
        public void GetFlagsListsEachSetKindAndUserKindsMayBeCombined()
        {
            var kinds = EventType.UserStatusUpdated | EventType.UsernameUpdated;
            Assert.Equal(new[] { EventType.UserStatusUpdated, EventType.UsernameUpdated }, kinds.GetFlags());
            // includeUnknown puts None first, so None is listed only on request; a None value
            // without the flag yields an empty list.
            Assert.Equal(new[] { EventType.None, EventType.UserStatusUpdated, EventType.UsernameUpdated }, kinds.GetFlags(includeUnknown: true));
            Assert.Empty(EventType.None.GetFlags());
            // Two user kinds share a target, so the combined flags pass validation and survive a
            // subscribe request's round trip.
            Assert.Equal(kinds, Msg.RoundTrip(new ClientSubscribeEventRequest { EventTypes = kinds, Subject = "ann" }).EventTypes);
        }
    }

    public class BinaryFormatTests
    {
        /// <summary>
        /// The bytes are copied into a new stream, so reading starts at position zero and the
        /// stream length equals the bytes written.
        /// </summary>
        private static BinaryReader Written(Action<BinaryWriter> write)
        {
            var ms = new MemoryStream();
            write(new BinaryWriter(ms));
            return new BinaryReader(new MemoryStream(ms.ToArray()));
        }

        [Fact]
        public void LengthPrefixIsFourBytesCountingEncodedBytes()
        {
            // "é" is two UTF-8 bytes, so the stream holds a 4-byte prefix plus 2 bytes, 6 in all.
            // The prefix reads 2, counting bytes, not characters.
            var r = Written(w => w.Write("é", Encoding.UTF8));
            Assert.Equal((6L, 2), (r.BaseStream.Length, r.ReadInt32()));
            r.BaseStream.Position = 0;
            Assert.Equal("é", r.ReadString(Encoding.UTF8));
            // A prefix longer than what is left yields the bytes that are there.
            Assert.Equal("abc", Written(w => { w.Write(10); w.Write(Encoding.UTF8.GetBytes("abc")); }).ReadString(Encoding.UTF8));
        }

        [Fact]
        public void Base64OptionCarriesTheEncodedText()
        {
            // "hé" is three UTF-8 bytes, sent as the four ASCII characters "aMOp", so the prefix
            // counts the encoded text (4). Reading with the same flag decodes it back.
            var r = Written(w => w.Write("hé", Encoding.UTF8, true));
            Assert.Equal((4, "aMOp"), (r.ReadInt32(), Encoding.ASCII.GetString(r.ReadBytes(4))));
            r.BaseStream.Position = 0;
            Assert.Equal("hé", r.ReadString(Encoding.UTF8, true));
        }

        [Fact]
        public void DateTimeTravelsInUtcAndBadTextFallsBack()
        {
            // 07:08:09 at +02:00 is 05:08:09 UTC. Taking LocalDateTime makes the writer convert
            // from the machine's own zone, whatever that zone is.
            var local = new DateTimeOffset(2024, 5, 6, 7, 8, 9, TimeSpan.FromHours(2)).LocalDateTime;
            var r = Written(w => { w.Write(local); w.Write("yesterday", Encoding.UTF8); });
            // A date is written as a length-prefixed UTC string with a +00:00 offset, which is why
            // ReadString can read it.
            Assert.Equal("2024-05-06T05:08:09 +00:00", r.ReadString(Encoding.UTF8));
            r.BaseStream.Position = 0;
            var back = r.ReadDateTime();
            Assert.Equal((new DateTime(2024, 5, 6, 5, 8, 9), DateTimeKind.Utc), (back, back.Kind));
            // "yesterday" does not parse, so ReadDateTime returns 2050-01-01 rather than throwing.
            Assert.Equal(new DateTime(2050, 1, 1), r.ReadDateTime());
        }

        [Fact]
        public void EnumsTravelByNameAndGuidsAsText()
        {
            var id = Guid.NewGuid();
            var kinds = EventType.UserStatusUpdated | EventType.UsernameUpdated;
            var r = Written(w => { w.Write(kinds); w.Write(kinds); w.Write(id); w.Write("not-a-guid", Encoding.UTF8); });
            // A flags value travels as its comma-separated names, and ReadEnum parses them back
            // into the combined value.
            Assert.Equal("UserStatusUpdated, UsernameUpdated", r.ReadString(Encoding.UTF8));
            Assert.Equal(kinds, r.ReadEnum<EventType>());
            Assert.Equal(id, r.ReadGuid());
            // Unlike dates, a bad Guid has no fallback and throws FormatException.
            Assert.Throws<FormatException>(() => r.ReadGuid());
        }

        [Fact]
        public void InnerMostMessageFollowsTheChain()
        {
            // The helper follows InnerException down to the last one; an exception with no inner
            // returns its own message.
            Assert.Equal("root", new Exception("top", new InvalidOperationException("mid", new Exception("root"))).InnerMostMessage());
            Assert.Equal("alone", new Exception("alone").InnerMostMessage());
        }
    }
}
