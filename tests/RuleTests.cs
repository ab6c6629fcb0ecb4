// The rules, branches and error paths that the jobs rest on.
using System.IO;
using TMPro;
using Xunit;

namespace ExocolonistJapanesePatch.Tests
{
    /// <summary>
    /// Covers the rules that the jobs rest on. These are how table lines are parsed and which
    /// duplicate keys win, what happens with no tables, the order of forms TranslateText tries,
    /// that loaded data is translated only once over many frames, and when the fallback font can be
    /// made. The tests also cover where its padding comes from and how fonts loaded later get the
    /// fallback. All tests drive the plugin through the same host helpers as the job tests, and
    /// their assertions on log text and dictionaries pin down the parsing and counting rules.
    /// </summary>
    public class RuleTests : PluginHost
    {
        [Fact]
        public void TableLinesSplitAtTheFirstTabAndSkipLinesWithoutAKey()
        {
            // The LocID key " intro " is trimmed to intro, and its value splits at the first tab
            // only, so the second tab stays inside a\nb\tc. Lines with an empty key or no tab are
            // skipped.
            string log = Start(" intro \ta\\nb\tc\n\tskipped\nnotab\n", "Two\\nLines\t二\\n行\n\tskipped\nnotab\n  Padded  \t  パッド  \nHello\tA\nhello\tB\nHello\tC\n");

            // The master count is 5 because it counts accepted lines, and the repeated Hello line
            // counts again even though it adds no new key.
            Assert.Contains("Loaded 1 LocIDs and 5 master text entries.", log);
            Assert.Equal("a\nb\tc", ExocolonistJapanesePlugin.LocIdDict["intro"]);
            Assert.Equal("二\n行", ExocolonistJapanesePlugin.ExactDict["Two\nLines"]);
            // A padded line is stored twice, once with its key and value as written and once with
            // both trimmed.
            Assert.Equal("  パッド  ", ExocolonistJapanesePlugin.ExactDict["  Padded  "]);
            Assert.Equal("パッド", ExocolonistJapanesePlugin.ExactDict["Padded"]);
            // The exact table keeps the last line of a key, the case-insensitive one the first.
            Assert.Equal("C", ExocolonistJapanesePlugin.ExactDict["Hello"]);
            // The exact table is case-sensitive, so hello is its own key.
            Assert.Equal("B", ExocolonistJapanesePlugin.ExactDict["hello"]);
            // The case-insensitive table finds HELLO and keeps A, from the first of the three
            // lines.
            Assert.Equal("A", ExocolonistJapanesePlugin.LowerDict["HELLO"]);
        }

        [Fact]
        public void MissingTablesLoadNothingAndBreakNothing()
        {
            string log = Start(null, null);

            Assert.Contains("Loaded 0 LocIDs and 0 master text entries.", log);
            Assert.DoesNotContain("Error", log);
            // With no tables, text passes through unchanged.
            Assert.Equal("Yes", TextFilter.FilterResultText("Yes"));
        }

        [Theory]
        [InlineData("YES", "はい")]
        [InlineData("  Yes\n", "  はい\n")]
        [InlineData("Hello there.\n\nUnknown\n\nYes", "こんにちは。\n\nUnknown\n\nはい")]
        [InlineData("<i>Quiet</i>", "<i>静か</i>")]
        [InlineData("<i>You feel a chill.</i>", "<i>寒気がした。</i>")]
        [InlineData("123", "123")]
        [InlineData("Unknown words", "Unknown words")]
        public void TranslateTextTriesEachFormInTurn(string english, string expected)
        {
            Start(null, "Yes\tはい\nHello there.\tこんにちは。\nQuiet\t静か\n_You feel a chill._\t_寒気がした。_\n123\t百二十三\n");

            // The cases, in order, show case-insensitive matching, surrounding whitespace kept,
            // paragraphs split at blank lines with the unknown one kept, tags kept around a
            // translated inner text, and <i>…</i> matched against a key written with underscores.
            // They also show a number-only string left alone even though 123 is in the table, and
            // unknown text returned as it is.
            Assert.Equal(expected, ExocolonistJapanesePlugin.TranslateText(english));
        }

        [Fact]
        public void UpdateTranslatesTheLoadedDataOnlyOnce()
        {
            Start(null, "Seed\t種\n");
            TMP_FontAsset gameFont = new TMP_FontAsset();
            File.WriteAllText(FontFile, "");
            CardData.allCards.Add(new CardData { cardName = "Seed" });

            // 200 frames of 16 ms give the update about 3.2 seconds of chances to run the data job
            // again.
            string log = Frames(200, 0.016f);

            Assert.Equal("種", CardData.allCards[0].cardName);
            // Exactly one log line reports the data objects, so the job ran once.
            Assert.Single(log.Split('\n'), line => line.Contains("in-memory data objects"));
        }

        [Fact]
        public void NoFallbackIsMadeUntilThereAreGameFontsAndAFontFile()
        {
            Start(null, null);
            File.WriteAllText(FontFile, "");
            // The first frame has a font file but no game font, and the second has a game font but
            // no file. Only the third, which has both, makes the fallback.
            Frames(1, 0.016f);
            Assert.Null(ExocolonistJapanesePlugin.JaFallbackFont);

            File.Delete(FontFile);
            TMP_FontAsset gameFont = new TMP_FontAsset();
            Frames(1, 0.016f);
            Assert.Null(ExocolonistJapanesePlugin.JaFallbackFont);

            File.WriteAllText(FontFile, "");
            Frames(1, 0.016f);
            Assert.NotNull(ExocolonistJapanesePlugin.JaFallbackFont);
        }

        /// <summary>
        /// A padding of 0 counts as none, so all-zero gives the default of 5, and [0, 7, 9] gives
        /// 7, the first non-zero value.
        /// </summary>
        [Theory]
        [InlineData(new[] { 0 }, 5)]
        [InlineData(new[] { 0, 7, 9 }, 7)]
        public void PaddingComesFromTheFirstGameFontThatHasOne(int[] gamePaddings, int expected)
        {
            Start(null, null);
            TMP_FontAsset[] gameFonts = System.Array.ConvertAll(gamePaddings, padding => new TMP_FontAsset { atlasPadding = padding });
            File.WriteAllText(FontFile, "");

            Frames(1, 0.016f);

            Assert.Equal(expected, ExocolonistJapanesePlugin.JaFallbackFont.atlasPadding);
        }

        [Fact]
        public void FontLoadedLaterIsAttachedOnceAtTheNextCheck()
        {
            Start(null, null);
            TMP_FontAsset gameFont = new TMP_FontAsset();
            File.WriteAllText(FontFile, "");
            Frames(1, 0.016f);
            TMP_FontAsset laterFont = new TMP_FontAsset();

            // laterFont is created after the fallback exists, and after 30 more frames, about 0.48
            // seconds, it still has no fallback.
            Frames(30, 0.016f);
            Assert.Null(laterFont.fallbackFontAssetTable);
            Frames(40, 0.016f);
            new TMP_Text().text = "Yes";

            // Each list holds the fallback exactly once, so the later check attached it to the new
            // font without adding it a second time to gameFont.
            Assert.Equal(new[] { ExocolonistJapanesePlugin.JaFallbackFont }, laterFont.fallbackFontAssetTable);
            Assert.Equal(new[] { ExocolonistJapanesePlugin.JaFallbackFont }, gameFont.fallbackFontAssetTable);
        }
    }
}
