/*
 * Tests that ValueMatcher.Match follows the operator name and the case flag, and that a regex
 * which will not compile yields false plus an explanatory message.
 */
using UninstallRec.Detection.Matching;
using Xunit;

namespace UninstallRec.Tests
{
    public sealed class ValueMatcherTests
    {
        /// <summary>
        /// The rows expect operator names to match whatever their case ("EQUALS"), "Contains" with
        /// an empty expected value to fail, "StartsWith" to return false, and empty actual and
        /// operator with "x" to match.
        /// </summary>
        [Theory]
        [InlineData("", "", "x", false, true)]
        [InlineData(null, "exists", "x", false, false)]
        [InlineData("Foo", "Equals", "foo", false, false)]
        [InlineData("Foo", "EQUALS", "foo", true, true)]
        [InlineData("Foo Pro", "Contains", "o P", false, true)]
        [InlineData("Foo Pro", "Contains", "", false, false)]
        [InlineData("Foo 12.3", "Regex", @"^foo \d+\.\d$", true, true)]
        [InlineData("Foo 12.3", "Regex", @"^foo \d+\.\d$", false, false)]
        [InlineData("Foo", "StartsWith", "F", false, false)]
        public void Match_FollowsOperatorAndCase(string? actual, string op, string expected, bool ignoreCase, bool matched)
        {
            Assert.Equal(matched, ValueMatcher.Match(actual, op, expected, ignoreCase, out _));
        }

        [Fact]
        public void Match_BadRegexIsANonMatchWithAMessage()
        {
            // The unbalanced parenthesis makes the pattern invalid, so false comes back rather
            // than an exception.
            Assert.False(ValueMatcher.Match("Foo", "Regex", "(unclosed", false, out var message));
            Assert.StartsWith("Regex evaluation failed:", message);
        }
    }
}
