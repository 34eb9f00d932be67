/*
 * Calls the static helpers directly, without opening a window. The tests cover parsing of
 * access-table files, the names and cycle of rights, lenient number and string parsing, and the
 * hex group mask sent to devices. Each test feeds edge inputs and asserts the exact value or
 * fallback the helper returns.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace AccessControl.Tests
{
    /// <summary>
    /// The public helpers, as their comments describe them.
    /// </summary>
    public class HelperTests
    {
        /// <summary>
        /// Joins count copies of value with commas, so Row(3, "1") gives "1,1,1".
        /// </summary>
        static string Row(int count, string value)
        {
            return string.Join(",", Enumerable.Repeat(value, count));
        }

        [Fact]
        public void GetAccessTableKeepsLinesOf32EntriesAndTheLastOfAKey()
        {
            string file = Path.GetTempFileName();
            // Line b has 31 entries and d has a second colon in its key, so both are dropped; c's
            // two trailing empty entries still let it count; the later a line replaces the first.
            File.WriteAllLines(file, new[] { "a:" + Row(32, "1"), "b:" + Row(31, "1"), "c:" + Row(32, "1") + ",,", "d:x:" + Row(32, "1"), "a:" + Row(32, "2") });
            var table = UserAccessUtil.GetAccessTable(file);
            Assert.Equal(new[] { "a", "c" }, table.Keys.OrderBy(k => k));
            Assert.Equal(Row(32, "2"), string.Join(",", table["a"]));
            // A missing file gives an empty table rather than an exception.
            Assert.Empty(UserAccessUtil.GetAccessTable(file + ".missing"));
        }

        [Fact]
        public void RightsAreNamedAndCycle()
        {
            // Only "1" has a name; 3, -1 and a non-number all give an empty description.
            Assert.Equal(new[] { "View", "", "", "" }, new[] { "1", "3", "-1", "x" }.Select(UserAccessUtil.GetUserAccessDesc));
            Assert.Equal(UserAccessRight.View, UserAccessUtil.FetchNext(UserAccessRight.Disabled));
            // FetchNext wraps from Control back to Disabled, closing the cycle.
            Assert.Equal(UserAccessRight.Disabled, UserAccessUtil.FetchNext(UserAccessRight.Control));
            Assert.Equal("Control", UserAccessRight.Control.GetUserAccessRightDesc());
        }

        [Fact]
        public void ParsingAndStringHelpersFallBackAsWritten()
        {
            Assert.Equal(12, "12".ParseInt(7));
            // A decimal string is not an int, so the given default 7 comes back.
            Assert.Equal(7, "1.5".ParseInt(7));
            Assert.Equal(7, ((object)null).ParseInt(7));
            Assert.Equal(3, ((object)3L).ParseInt());
            // Empty text gives null, but text that can't be parsed gives 0.
            Assert.Null("".ParseNullableInt());
            Assert.Equal(0, "x".ParseNullableInt());
            Assert.Equal("d", ((object)null).GetString("d"));
            Assert.Equal("ab", "abc".LeftStr(2));
            Assert.Equal("abc", "abc".LeftStr(9));
            // LeftStr caps a long length at the string's length but throws for a negative one.
            Assert.Throws<ArgumentOutOfRangeException>(() => "abc".LeftStr(-1));
        }

        [Fact]
        public void FormatGroupStringSetsBitNMinusOne()
        {
            // Group n sets bit n-1, so groups 1 and 3 give 1 + 4 = 5, written as eight hex digits.
            Assert.Equal("00000005", NetUserAccessListener.FormatGroupString(new[] { "1", "3" }));
            // 0, -2 and x are skipped, and 32 sets the top bit, giving 80000000.
            Assert.Equal("80000000", NetUserAccessListener.FormatGroupString(new[] { "0", "-2", "x", "32" }));
            Assert.Equal("00000000", NetUserAccessListener.FormatGroupString(new string[0]));
        }
    }
}
