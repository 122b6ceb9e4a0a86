/*
 * Checks SocketUtils.InterpretLine with its pieces joined by '|': runs of spaces do not make empty
 * pieces, quoted text stays one piece, autoTrim trims it, and an unclosed quote runs to the end.
 */
using Market.Lib.Socket;
using Xunit;

namespace Tests.Lib
{
    public class SocketUtilsTests
    {
        [Theory]
        [InlineData("cmd  a \"b c\" d", false, "cmd|a|b c|d")]
        [InlineData("\" x \" y", false, " x |y")]
        [InlineData("\" x \" y", true, "x|y")]
        [InlineData("a \"b c ", true, "a|b c")]
        public void InterpretLineSplitsKeepingQuotedTextWhole(string line, bool autoTrim, string expected)
        {
            Assert.Equal(expected, string.Join("|", SocketUtils.InterpretLine(line, autoTrim)));
        }
    }
}
