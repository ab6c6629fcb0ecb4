// One test a job of the plugin, run through the plugin as the host starts and calls it.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TMPro;
using Xunit;

namespace ExocolonistJapanesePatch.Tests
{
    /// <summary>
    /// Each test starts the plugin through the inherited host, with the LocID table as the first
    /// argument to Start and the master text table as the second (null for none), then checks one
    /// job end to end. The jobs covered are table loading, text lookup, label rewriting, localized
    /// text, result filtering, translating loaded game data and building the fallback font. Start,
    /// Capture and Frames return the captured log, which several tests read for counts. Tests that
    /// need the fallback font write an empty file at FontFile and create a TMP_FontAsset
    /// beforehand, and the plugin finds that font without being handed it.
    /// </summary>
    public class JobTests : PluginHost
    {
        [Fact]
        public void StartLoadsBothTablesAndAppliesThePatches()
        {
            // The LocID table has one line and the master table two, which gives the counts of 1
            // and 2 in the log.
            string log = Start("intro\t始まり\n", "Yes\tはい\nNo\tいいえ\n");

            Assert.Contains("Loaded 1 LocIDs and 2 master text entries.", log);
            // Filtering a master key shows that Start has already applied the result-text patch.
            Assert.Equal("はい", TextFilter.FilterResultText("Yes"));
        }

        [Fact]
        public void TranslateTextFindsTheJapanese()
        {
            Start(null, "Start Game\tゲームを始める\n");

            Assert.Equal("ゲームを始める", ExocolonistJapanesePlugin.TranslateText("Start Game"));
            // Tr and TranslateText give the same Japanese for the same master key.
            Assert.Equal("ゲームを始める", ExocolonistJapanesePlugin.Tr("Start Game"));
        }

        [Fact]
        public void LabelHoldsTheJapaneseAndMakesTheFallbackFont()
        {
            Start(null, "Settings\t設定\n");
            // gameFont is never passed to the plugin, so the plugin can only reach it through its
            // own search for loaded fonts.
            TMP_FontAsset gameFont = new TMP_FontAsset();
            // The font file only has to exist, and an empty file is enough here.
            File.WriteAllText(FontFile, "");

            TMP_Text label = new TMP_Text();
            label.text = "Settings";

            // Reading the text back after setting it returns the translation, so the English never
            // stays on the label.
            Assert.Equal("設定", label.text);
            // No frame has run in this test, so setting the label's text is what built the
            // fallback font and put it first in the game font's fallback list.
            Assert.Same(ExocolonistJapanesePlugin.JaFallbackFont, gameFont.fallbackFontAssetTable[0]);
        }

        [Fact]
        public void LocalizedTextTakesTheLocIdTableFirst()
        {
            Start("intro\t始まり\n", "Welcome.\tようこそ。\n");
            // Both objects share the English "Welcome.", but only byId has an id found in the
            // LocID table.
            TextLocalized byId = new TextLocalized("intro", "Welcome.");
            TextLocalized byText = new TextLocalized("other", "Welcome.");

            // For byId the LocID entry wins over the master entry for the same English text,
            // giving 始まり rather than ようこそ。.
            Assert.Equal("始まり", byId.GetText(Locale.English));
            Assert.Equal("ようこそ。", byText.GetText(Locale.English));
        }

        [Fact]
        public void ResultTextIsTranslatedBeforeAndAfterTheFilter()
        {
            // The prefix turns the first key into the second, which only the postfix translates.
            Start(null, "You won.\tVictory\nVictory\t勝利\n");

            // One call goes through both steps, so "You won." becomes Victory and then 勝利.
            Assert.Equal("勝利", TextFilter.FilterResultText("You won."));
        }

        [Fact]
        public void LoadedGameDataOfEveryKindIsTranslated()
        {
            // Each word is a distinct English value for one field, and the texts list at the end
            // is built in the same order, so the final comparison pairs every field with its own
            // word.
            string[] words = { "Hi.", "Sunny", "Likes", "Brave", "Timid", "Garden", "Wet", "Plains", "Farming", "Green", "Grows.", "Extra.", "Snip.", "Tired", "Slow.", "Weak.", "Farmer", "Long ago.", "Helper", "Helps.", "Seed", "Dig", "Digs.", "Tip", "One tip", "No tip", "Gear tip", "Bonus", "Rain", "Shell", "Shells" };
            // For example "Hi." becomes the master line "Hi.\t訳Hi.\n", so every expected result is
            // 訳 followed by the English.
            Start("intro\t始まり\n", string.Join("", System.Array.ConvertAll(words, word => word + "\t訳" + word + "\n")));
            TextLocalized byId = new TextLocalized("intro", "Welcome.");
            // byText has an unknown id, so its English "Hi." can only be translated through the
            // master table.
            TextLocalized byText = new TextLocalized("other", "Hi.");
            Chara chara = new Chara { nickname = "Sunny", fillbarDatas = new[] { new FillbarData { labelLeft = "Brave", labelRight = "Timid" } } };
            chara.facts[CharaFact.likes] = "Likes";
            Chara.allCharas.Add(chara);
            Location.allLocations.Add(new Location { locationName = "Garden" });
            Season.allSeasons.Add(new Season { seasonName = "Wet" });
            Biome.allBiomes.Add(new Biome { biomeRegionName = "Plains" });
            Job.allJobs.Add(new Job { jobName = "Farming" });
            // The snippets array is kept outside the Perk so that the test can see its element
            // replaced in place.
            string[] snippets = { "Snip." };
            Perk perk = new Perk(snippets, "Extra.") { perkName = "Green", description = "Grows." };
            Perk.allPerks.Add(perk);
            Status.allStatuses.Add(new Status { statusName = "Tired", description = "Slow.", effect = "Weak." });
            Ending.allEndings.Add(new Ending { endingName = "Farmer", preamble = "Long ago." });
            Cheevo.allCheevos.Add(new Cheevo { cheevoName = "Helper", description = "Helps." });
            CardData.allCards.Add(new CardData { cardName = "Seed" });
            // The ability is not added to any list here, yet its six texts are among the values
            // checked below.
            CardAbilityType ability = new CardAbilityType { abilityName = "Dig", text = "Digs.", tooltip = "Tip", singularTooltip = "One tip", negativeTooltip = "No tip", gearTooltip = "Gear tip" };
            BattleBonus.allBonuses.Add(new BattleBonus { bonusName = "Bonus" });
            BattleCondition.allConditions.Add(new BattleCondition { conditionName = "Rain" });
            Collectible.allCollectibles.Add(new Collectible { collectibleName = "Shell", collectibleNamePlural = "Shells" });

            // The translation of loaded data runs as part of the game's own LoadAllData, and its
            // log is captured.
            string log = Capture(ParserData.LoadAllData);

            Assert.Contains("Translated 16 in-memory data objects!", log);
            // textByLocale is read by reflection so that the stored value itself is checked, not a
            // lookup made when GetText runs.
            FieldInfo textByLocale = typeof(TextLocalized).GetField("textByLocale", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.Equal("始まり", ((Dictionary<Locale, string>)textByLocale.GetValue(byId))[Locale.English]);
            List<string> texts = new List<string> { ((Dictionary<Locale, string>)textByLocale.GetValue(byText))[Locale.English], chara.nickname, chara.facts[CharaFact.likes], chara.fillbarDatas[0].labelLeft, chara.fillbarDatas[0].labelRight };
            // perkExtraSnippet is non-public, so it is also read by reflection.
            texts.AddRange(new[] { Location.allLocations[0].locationName, Season.allSeasons[0].seasonName, Biome.allBiomes[0].biomeRegionName, Job.allJobs[0].jobName, perk.perkName, perk.description, (string)typeof(Perk).GetField("perkExtraSnippet", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(perk), snippets[0] });
            texts.AddRange(new[] { Status.allStatuses[0].statusName, Status.allStatuses[0].description, Status.allStatuses[0].effect, Ending.allEndings[0].endingName, Ending.allEndings[0].preamble, Cheevo.allCheevos[0].cheevoName, Cheevo.allCheevos[0].description, CardData.allCards[0].cardName });
            texts.AddRange(new[] { ability.abilityName, ability.text, ability.tooltip, ability.singularTooltip, ability.negativeTooltip, ability.gearTooltip, BattleBonus.allBonuses[0].bonusName, BattleCondition.allConditions[0].conditionName, Collectible.allCollectibles[0].collectibleName, Collectible.allCollectibles[0].collectibleNamePlural });
            Assert.Equal(System.Array.ConvertAll(words, word => "訳" + word), texts.ToArray());
        }

        [Fact]
        public void UpdateMakesTheFallbackFontAndPutsItFirst()
        {
            // Both tables are null, so this test covers only the font job.
            Start(null, null);
            TMP_FontAsset other = new TMP_FontAsset();
            // The padding of 9 and the existing fallback named other let the test check that the
            // new font copies the padding and goes ahead of other.
            TMP_FontAsset gameFont = new TMP_FontAsset { atlasPadding = 9, fallbackFontAssetTable = new List<TMP_FontAsset> { other } };
            File.WriteAllText(FontFile, "");

            // A single 16 ms frame is enough to build and attach the font.
            string log = Frames(1, 0.016f);

            TMP_FontAsset made = ExocolonistJapanesePlugin.JaFallbackFont;
            Assert.Contains("(padding=9)", log);
            Assert.Equal("Exocolonist_JA_Fallback", made.name);
            Assert.Equal(FontFile, made.sourceFontFile.path);
            Assert.Equal((36, 9, 2048, 2048, AtlasPopulationMode.Dynamic, true), (made.faceInfo.pointSize, made.atlasPadding, made.atlasWidth, made.atlasHeight, made.atlasPopulationMode, made.isMultiAtlasTexturesEnabled));
            float[] face = { made.faceInfo.scale, made.faceInfo.lineHeight, made.faceInfo.ascentLine, made.faceInfo.capLine, made.faceInfo.meanLine, made.faceInfo.descentLine };
            // Apart from scale, each metric is the 36-point size times a ratio: 36 × 1.15 = 41.4,
            // 36 × 0.88 = 31.68, 36 × 0.78 = 28.08, 36 × 0.58 = 20.88 and 36 × −0.22 = −7.92.
            Assert.Equal(new[] { 0.85, 41.4, 31.68, 28.08, 20.88, -7.92 }, System.Array.ConvertAll(face, value => System.Math.Round(value, 2)));
            // The new font is put in front of the entry that was already there, not after it.
            Assert.Equal(new[] { made, other }, gameFont.fallbackFontAssetTable);
            // other is itself a loaded font, so it also gets the new font as its only fallback.
            Assert.Equal(new[] { made }, other.fallbackFontAssetTable);
        }
    }
}
