/*
 * Checks the string helpers that cut text to a field's declared length and tidy whitespace and
 * control characters. Each test feeds edge inputs such as null, empty, over-long text and zero or
 * negative lengths, and asserts the exact result.
 */
using QuaraNo.Orm.Entities;
using Xunit;

namespace Backend.Tests;

public class StringHelperTests
{
    // CustomerFields.Name allows 50 characters, CustomerFields.Score has no length.
    [Fact]
    public void MaxCutsToTheFieldLength()
    {
        var text = new string('x', 60);

        Assert.Equal(50, text.Max(CustomerFields.Name).Length);
        // Max turns null into an empty string, while LimitLength below keeps null as null.
        Assert.Equal("", ((string)null).Max(CustomerFields.Name));
        Assert.Equal("abc", "abcdef".Max(3));
        // A length of 0 means no cut at all.
        Assert.Equal("abcdef", "abcdef".Max(0));
        Assert.Equal(text, text.LimitLength(CustomerFields.Score));
        Assert.Null(((string)null).LimitLength(CustomerFields.Name));
    }

    [Fact]
    public void SlimCollapsesWhitespaceWithinTheLength()
    {
        Assert.Equal("a b", "  a \t  b ".Slim());
        // With a 4-character field, "ab  cd" first collapses to "ab cd" and is then cut to "ab c".
        Assert.Equal("ab c", "ab  cd".Slim(new EntityField(new QuaraNo.Orm.MetaDataField("x", typeof(string), 4)), false));
        // With the flag true, whitespace-only input becomes null; with it false (next line), empty
        // input stays empty.
        Assert.Null("   ".Slim(CustomerFields.Name, true));
        Assert.Equal("", "".Slim(CustomerFields.Name, false));
        Assert.Equal("y", " y".Slim(new EntityField(new QuaraNo.Orm.MetaDataField("x", typeof(string), 1)), true));
    }

    [Fact]
    public void MaxAndNormalizeDropsControlCharacters()
    {
        // Tabs collapse to one space before the cut to 2, so the trailing space of "a " survives.
        Assert.Equal("a ", "a\t\tb ".MaxAndNormalize(new EntityField(new QuaraNo.Orm.MetaDataField("x", typeof(string), 2))));
        Assert.Equal("a b", "a\u0001 \n b".MaxAndNormalize(CustomerFields.Name));
        Assert.Equal("hello world", "  hello   world  ".MaxAndNormalize(CustomerFields.Name));
    }

    [Fact]
    public void NormalizeResponseCleansAndCutsText()
    {
        Assert.Equal("a b c", StringExtension.NormalizeResponse(" a\r\n b\u0007  c "));
        // These arguments keep the CRLF line break but still strip the bell character.
        Assert.Equal("a\r\nb", StringExtension.NormalizeResponse("a\r\nb\u0007", -1, true, true));
        Assert.Equal("ab", "  ab   cd".NormalizeResponse(new EntityField(new QuaraNo.Orm.MetaDataField("x", typeof(string), 3))));
        // The emoji is a two-char surrogate pair; with the last argument true a cut at 2 drops it
        // whole, and with false it keeps two chars.
        Assert.Equal("a", StringExtension.NormalizeResponse("a\U0001F600", 2, false, true));
        Assert.Equal(2, StringExtension.NormalizeResponse("a\U0001F600", 2, false, false).Length);
        // Pieces are trimmed and empty ones between double commas are dropped.
        Assert.Equal(new[] { "1", "2", "3" }, StringExtension.BreakIntoSegments(" 1, 2,,3 ", ','));
    }
}
