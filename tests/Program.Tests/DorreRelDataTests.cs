/*
 * Tests the data helpers in isolation: Json must round trip values and return null for malformed
 * text, and Parser getters must convert types or fall back to defaults. User must round trip
 * through its dictionary, SortUtils must order users, channels and messages, and TimeUtil must
 * measure elapsed time.
 */
using System.Collections.Generic;
using System.Linq;
using DorreRel;
using DorreRel.Social;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    // The data rules the network and the screens rest on: JSON text, typed reads, model round trips, orders.
    public class DorreRelDataTests
    {
        [Fact]
        public void JsonRoundTripKeepsNestingNumbersAndEscapes()
        {
            // Mixes the value kinds the serializer must handle: a string with a quote, newline,
            // backslash and non-ASCII letter, an int, a float, a list holding null, an array, a
            // typed dictionary and a Vector3.
            string text = Json.Serialize(new Dictionary<string, object>
            {
                {"name", "a \"quoted\"\n\\ é"},
                {"count", 3},
                {"ratio", 0.5f},
                {"list", new List<object> { true, null, "x" }},
                {"ids", new[] { "a", "b" }},
                {"inner", new Dictionary<string, string> { {"k", "v"} }},
                {"pos", new Vector3(1, 2.5f, -3)}
            });
            var back = (Dictionary<string, object>)Json.Deserialize(text);
            Assert.Equal("a \"quoted\"\n\\ é", back["name"]);
            // Numbers come back widened: integers as long (3L) and floats as double (0.5).
            Assert.Equal(3L, back["count"]);
            Assert.Equal(0.5, back["ratio"]);
            Assert.Equal(new List<object> { true, null, "x" }, back["list"]);
            // A string array comes back as a List<object>.
            Assert.Equal(new List<object> { "a", "b" }, back["ids"]);
            Assert.Equal("v", ((Dictionary<string, object>)back["inner"])["k"]);
            // The Vector3 is written in a form that Parser.getVector3 reads back.
            Assert.Equal(new Vector3(1, 2.5f, -3), Parser.getVector3(back, "pos"));
            Assert.Equal("\u00e9\t", Json.Deserialize("\"\\u00e9\\t\""));
        }

        [Theory]
        [InlineData("")]
        [InlineData("{\"a\":}")]
        [InlineData("[1,2")]
        [InlineData("{\"a\":1} trailing")]
        [InlineData("<html>")]
        public void JsonGivesNullForBadInput(string text)
        {
            // Empty text, a missing value, an unclosed array, trailing text and non-JSON all give
            // null rather than an exception.
            Assert.Null(Json.Deserialize(text));
        }

        [Fact]
        public void ParserConvertsAndFallsBackToDefaults()
        {
            var obj = (Dictionary<string, object>)Json.Deserialize("{\"i\":7,\"d\":2.75,\"s\":\"12\",\"b\":true,\"arr\":[\"x\",3],\"url\":\"yas://?c=AB%20CD&x=1\"}");
            Assert.Equal(7, Parser.getInt(obj, "i"));
            // getInt truncates 2.75 to 2 and parses the numeric string "12".
            Assert.Equal(2, Parser.getInt(obj, "d"));
            Assert.Equal(12, Parser.getInt(obj, "s"));
            Assert.Equal(7L, Parser.getLong(obj, "i", 0));
            Assert.Equal(2.75f, Parser.getFloat(obj, "d"));
            Assert.True(Parser.getBoolean(obj, "b"));
            Assert.Equal(new[] { "x", "3" }, Parser.getStringArray(obj, "arr"));
            // The parameter value is percent-decoded: AB%20CD becomes "AB CD".
            Assert.Equal("AB CD", Parser.getStringFromUrlParametersString(Parser.getString(obj, "url"), "c"));

            // Fallbacks: a missing key gives "" and a non-string gives the passed default. A null
            // dictionary gives the default, a non-boolean false, a non-array an empty array, a
            // non-vector Vector3.zero and a missing URL parameter "".
            Assert.Equal("", Parser.getString(obj, "missing"));
            Assert.Equal("def", Parser.getString(obj, "i", "def"));
            Assert.Equal(5, Parser.getInt(null, "i", 5));
            Assert.False(Parser.getBoolean(obj, "s"));
            Assert.Empty(Parser.getStringArray(obj, "i"));
            Assert.Equal(Vector3.zero, Parser.getVector3(obj, "s"));
            Assert.Equal("", Parser.getStringFromUrlParametersString("yas://?x=1", "c"));
        }

        [Fact]
        public void UserRoundTripsThroughItsDictionaryAndAMissingKeyResetsAField()
        {
            // age is given as the string "31" and read as the int 31.
            var user = new User(new Dictionary<string, object> { {"userId", "u1"}, {"name", "Ann"}, {"age", "31"}, {"isOnline", true}, {"session", "s1"} });
            var copy = new User((Dictionary<string, object>)Json.Deserialize(user.stringify()));
            Assert.True(copy.isEqual(user));
            Assert.Equal(31, copy.age);
            Assert.Equal("s1", copy.session);

            // Parsing a dictionary with only userId resets name to "" and isOnline to false, but
            // leaves session as it was.
            copy.parse(new Dictionary<string, object> { {"userId", "u1"} });
            Assert.Equal("", copy.name);
            Assert.False(copy.isOnline);
            Assert.Equal("s1", copy.session);
        }

        [Fact]
        public void SortUtilsOrders()
        {
            var a = new User(new Dictionary<string, object> { {"userId", "a"} });
            var b = new User(new Dictionary<string, object> { {"userId", "b"}, {"isOnline", true} });
            var c = new User(new Dictionary<string, object> { {"userId", "c"}, {"isOnline", true} });
            // Online users b and c come before offline a.
            Assert.Equal(new[] { "b", "c", "a" }, SortUtils.GetUsersByIsOnline(new List<User> { a, b, c }).Select(u => u.userId));
            // Copied User objects with the same ids in the same order count as the same list; the
            // same users in another order do not.
            Assert.True(SortUtils.isSameUsersLists(new List<User> { a, b }, new List<User> { new User(a), new User(b) }));
            Assert.False(SortUtils.isSameUsersLists(new List<User> { a, b }, new List<User> { b, a }));

            var light = new Channel(new Dictionary<string, object> { {"channelId", "light"}, {"weight", 1L} });
            var heavy = new Channel(new Dictionary<string, object> { {"channelId", "heavy"}, {"weight", 9L} });
            // Channels come heaviest first; messages below come in rising timestamp order.
            Assert.Equal(new[] { "heavy", "light" }, SortUtils.GetChannelsByWeight(new List<Channel> { light, heavy }).Select(ch => ch.channelId));

            var late = new Message(new Dictionary<string, object> { {"message", "second"}, {"timestamp", 2000L} });
            var early = new Message(new Dictionary<string, object> { {"message", "first"}, {"timestamp", 1000L} });
            Assert.Equal(new[] { "first", "second" }, SortUtils.GetMessagesByTimestamp(new List<Message> { late, early }).Select(m => m.message));
        }

        [Fact]
        public void TimeUtilMeasuresElapsedTime()
        {
            // The start is 2500 ms back; the upper bounds allow for a slow run.
            long start = TimeUtil.Current() - 2500;
            Assert.InRange(TimeUtil.MilliSecondsElapsed(start), 2500, 4000);
            Assert.InRange(TimeUtil.SecondsElapsed(start), 2, 3);
            // 2100 ms elapsed gives 2 whole seconds.
            Assert.Equal(2, TimeUtil.SecondsElapsedInInt(TimeUtil.Current() - 2100));
        }
    }
}
