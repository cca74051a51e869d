/*
 * Pins the behaviour of small framework helpers: Utf8Checker on temp files, the conversion and
 * formatting extensions, and the byte-frame helpers. It also covers TranslateExtension's language
 * lookup, MathParser's two evaluation orders, and IdeaAdo's literals for SQL Server and SQLite.
 * The translation language and the current culture are shared statics, so the tests change them
 * inside try blocks and restore them in finally.
 */
using System.Data;
using System.IO;
using System.Text;
using Privemex.Framework;
using Xunit;

namespace Fly.Tests
{
    public class Utf8CheckerTests
    {
        [Fact]
        public void TellsUtf8FromOtherEncodings()
        {
            string utf8 = Path.GetTempFileName(), latin = Path.GetTempFileName();
            File.WriteAllBytes(utf8, Encoding.UTF8.GetBytes("صيدلية Fly"));
            // 0xE9 followed by a space is an incomplete UTF-8 sequence and 0xFF never occurs in
            // UTF-8, so this file must be rejected.
            File.WriteAllBytes(latin, new byte[] { 0x43, 0x61, 0x66, 0xE9, 0x20, 0xFF });
            var checker = new Utf8Checker();
            Assert.True(checker.IsUtf8(utf8));
            Assert.False(checker.IsUtf8(latin));
        }
    }

    public class ExtensionsTests
    {
        [Fact]
        public void ConvertsDatabaseAndGridValues()
        {
            Assert.Equal(12, "12".ToInt());
            // The group separator is dropped and the fraction is cut, not rounded: 1,234.6 gives
            // 1234.
            Assert.Equal(1234, "1,234.6".ToInt());
            // Both null and DBNull give 0, so database cells convert without a check first.
            Assert.Equal(0, ((object)null).ToInt());
            Assert.Equal(0, System.DBNull.Value.ToInt());
            Assert.Equal(3.5, " 3.5 ".ToDouble());
            // Surrounding spaces are ignored, and text that does not parse gives 0 instead of
            // throwing.
            Assert.Equal(0, "abc".ToDouble());
            Assert.True("True".ToBool());
            // Both "True" and "1" read as true, and an empty string reads as false.
            Assert.True("1".ToBool());
            Assert.False("".ToBool());
            // The value is beyond the int range, so it needs ToLong.
            Assert.Equal(9000000000L, "9000000000".ToLong());
        }

        [Fact]
        public void BuildsSqlInListsAndFormats()
        {
            Assert.Equal("1,2,3", new System.Collections.Generic.List<int> { 1, 2, 3 }.ToConcatenatedString(false, ","));
            // With true, each item is wrapped in single quotes and embedded quotes are doubled,
            // ready for an SQL IN list.
            Assert.Equal("'a','O''Neil'", new System.Collections.Generic.List<string> { "a", "O'Neil" }.ToConcatenatedString(true, ","));
            Assert.Equal("1,234.50", 1234.5.ToStringFormated("#,##0.00"));
            // The result is yyyy/MM/dd; with false the 14:00 time is left out.
            Assert.Equal("2026/03/05", new System.DateTime(2026, 3, 5, 14, 0, 0).ToFormatedString(false));
        }

        [Fact]
        public void SplitsReceivedFramesAtTheSeparator()
        {
            byte[] data = Encoding.ASCII.GetBytes("one<eof>two<eof>three");
            // The data is cut at each <eof>, and the text after the last separator becomes the
            // final part.
            var parts = data.Separate(Encoding.ASCII.GetBytes("<eof>"));
            Assert.Equal(new[] { "one", "two", "three" }, System.Array.ConvertAll(parts, p => Encoding.ASCII.GetString(p)));
            Assert.Equal("ab", Encoding.ASCII.GetString(Encoding.ASCII.GetBytes("a").Concat(Encoding.ASCII.GetBytes("b"))));
            // SubArray takes a start index and a count: two items from index 1.
            Assert.Equal(new[] { 2, 3 }, new[] { 1, 2, 3, 4 }.SubArray(1, 2));
        }
    }

    public class TranslateExtensionTests
    {
        [Fact]
        public void GivesTheTextInTheChosenLanguageAndTheKeyWhenUnknown()
        {
            var table = new DataTable();
            table.Columns.Add("Key"); table.Columns.Add("English"); table.Columns.Add("Arabic");
            table.Rows.Add("save", "Save", "حفظ");
            // With a null Arabic cell, Translate returns the key itself, not the English text.
            table.Rows.Add("onlyEnglish", "Only English", null);
            // Load replaces the shared table, and Language is static, so the finally block sets
            // English back for other tests.
            TranslateExtension.Load(table);
            try
            {
                TranslateExtension.Language = LanguagesEnum.English;
                Assert.Equal("Save", "save".Translate());
                TranslateExtension.Language = LanguagesEnum.Arabic;
                Assert.Equal("حفظ", TranslateExtension.Translate("save"));
                Assert.Equal("onlyEnglish", "onlyEnglish".Translate());
                Assert.Equal("noSuchKey", "noSuchKey".Translate());
            }
            finally { TranslateExtension.Language = LanguagesEnum.English; }
        }
    }

    public class MathParserTests
    {
        [Fact]
        public void TemplatesUsePrecedenceTheCalculatorWorksLeftToRight()
        {
            var parser = new MathParser();
            // With false, precedence applies and 3*4 is done first, giving 14. With true, the
            // expression runs left to right like a calculator: (2+3)*4 = 20.
            Assert.Equal(14, parser.Calculate("2 + 3 * 4", out string error, false));
            Assert.Equal("", error);
            Assert.Equal(20, parser.Calculate("2 + 3 * 4", out error, true));
            // A unary minus before brackets gives -(2)*2 = -4.
            Assert.Equal(-4, parser.Calculate("-(1+1)*2", out error, false));
            // Division by zero and a dangling operator both return 0 and fill error, so callers
            // tell failure by error, not by the value.
            Assert.Equal(0, parser.Calculate("5 / 0", out error, true));
            Assert.NotEqual("", error);
            Assert.Equal(0, parser.Calculate("2 +", out error, false));
            Assert.NotEqual("", error);
        }
    }
}

namespace Fly.Tests
{
    using System;
    using Privemex.Framework;
    using Xunit;

    public class IdeaAdoFormatTests
    {
        [Fact]
        public void DatesAndTextsAreWrittenForEachDatabase()
        {
            var when = new DateTime(2026, 3, 5, 14, 7, 9);
            // The default target writes slashes; SQLite gets dashes.
            Assert.Equal("'2026/03/05 14:07:09'", IdeaAdo.FormatFullDate(when));
            Assert.Equal("'2026-03-05 14:07:09'", IdeaAdo.FormatFullDate(when, DatabaseTypesEnum.Sqlite));
            Assert.Equal("'2026/03/05'", IdeaAdo.FormatSimpleDate(when, DatabaseTypesEnum.SqlServer));
            // A null date yields an empty quoted literal.
            Assert.Equal("''", IdeaAdo.FormatFullDate(null));
            // Style 121 is SQL Server's yyyy-mm-dd hh:mi:ss form, and VarChar(19) cuts it at the
            // seconds.
            Assert.Equal("Convert(VarChar(19), ztime, 121)", IdeaAdo.FormatSelectDateTime("ztime"));
            Assert.Equal("strftime('%Y-%m-%d', ztime)", IdeaAdo.FormatSelectDateTime("ztime", DateTimeFormatEnum.yyyy_mm_dd, DatabaseTypesEnum.Sqlite));
            // The N prefix makes a Unicode literal for the Arabic text, and the apostrophe is
            // doubled.
            Assert.Equal("N'O''Neil ماجد'", IdeaAdo.FormatString("O'Neil ماجد"));

            // A machine whose date separator is not a slash writes the same literal.
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            try
            {
                // de-DE uses a dot as its date separator, and the literal must still carry
                // slashes.
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                Assert.Equal("'2026/03/05 14:07:09'", IdeaAdo.FormatFullDate(when));
            }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
        }
    }
}
