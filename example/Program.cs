// The example host: does the part of BepInEx, Unity and the game around the plugin, and no more.
// It starts the plugin, fills a small sample of game data, runs two simulated seconds of frames,
// then sets each line of standard input on a text label and passes it through the game's filter.
using System;
using System.Collections.Generic;
using System.Reflection;
using ExocolonistJapanesePatch;
using TMPro;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        // The game's own font is loaded before BepInEx starts any plugin, and stays loaded.
        List<TMP_FontAsset> gameFonts = new List<TMP_FontAsset> { new TMP_FontAsset { name = "GameFont SDF", atlasPadding = 9 } };

        // BepInEx creates the plugin; Unity then calls its Awake once.
        ExocolonistJapanesePlugin plugin = new ExocolonistJapanesePlugin();
        CallUnityMessage(plugin, "Awake");

        // The game's parser fills its data, then LoadAllData returns.
        CardData card = new CardData { cardName = "Gardening" };
        CardData.allCards.Add(card);
        Chara chara = new Chara { nickname = "Sunny", fillbarDatas = new[] { new FillbarData { labelLeft = "Brave", labelRight = "Timid" } } };
        chara.facts[CharaFact.likes] = "Loves the garden";
        Chara.allCharas.Add(chara);
        string[] snippets = { "Your plants thrive.", "Harvest doubled.\nEnjoy the meal." };
        Perk perk = new Perk(snippets, "Plants grow faster.") { perkName = "Green Thumb", description = "Plants grow faster." };
        Perk.allPerks.Add(perk);
        TextLocalized[] texts = { new TextLocalized("story_intro", "Welcome to the colony."), new TextLocalized("greeting", "Good morning."), new TextLocalized("farewell", "See you tomorrow.") };
        ParserData.LoadAllData();

        // Two seconds of frames at 60 a second; the game loads another font on the way.
        for (int frame = 0; frame < 120; frame++)
        {
            if (frame == 30)
            {
                gameFonts.Add(new TMP_FontAsset { name = "GameFont Bold SDF" });
            }
            Time.unscaledDeltaTime = 1f / 60f;
            CallUnityMessage(plugin, "Update");
        }

        Console.WriteLine("Game data after loading:");
        Console.WriteLine($"  card: {card.cardName}");
        Console.WriteLine($"  chara: {chara.nickname}, likes: {chara.facts[CharaFact.likes]}, fillbar: {chara.fillbarDatas[0].labelLeft} / {chara.fillbarDatas[0].labelRight}");
        Console.WriteLine($"  perk: {perk.perkName}, {perk.description}, extra: {Escape(typeof(Perk).GetField("perkExtraSnippet", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(perk) as string)}, snippets: {Escape(string.Join(" | ", snippets))}");
        foreach (TextLocalized text in texts)
        {
            Console.WriteLine($"  GetText(English) of {text.textID}: {Escape(text.GetText(Locale.English))}");
        }
        TMP_FontAsset made = ExocolonistJapanesePlugin.JaFallbackFont;
        Console.WriteLine(made == null ? "Fallback font: not made" : $"Fallback font: {made.name} from {made.sourceFontFile.path}, size {made.faceInfo.pointSize}, padding {made.atlasPadding}, {made.atlasWidth}x{made.atlasHeight} {made.atlasPopulationMode}, multi-atlas {made.isMultiAtlasTexturesEnabled}, scale {made.faceInfo.scale}, lineHeight {made.faceInfo.lineHeight}, ascent {made.faceInfo.ascentLine}, cap {made.faceInfo.capLine}, mean {made.faceInfo.meanLine}, descent {made.faceInfo.descentLine}");
        foreach (TMP_FontAsset font in gameFonts)
        {
            string fallbacks = font.fallbackFontAssetTable == null ? "none" : string.Join(", ", font.fallbackFontAssetTable.ConvertAll(fallback => fallback.name));
            Console.WriteLine($"Game font {font.name}: fallbacks: {fallbacks}");
        }

        // A literal \n in a typed line stands for a line break, so text of several paragraphs fits
        // on one line.
        TMP_Text label = new TMP_Text();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Replace("\\n", "\n");
            label.text = line;
            Console.WriteLine($"label:    {Escape(label.text)}");
            Console.WriteLine($"filtered: {Escape(TextFilter.FilterResultText(line))}");
        }
    }

    // Unity calls a behaviour's Awake and Update by name, whatever their access.
    private static void CallUnityMessage(MonoBehaviour behaviour, string message)
    {
        behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(behaviour, null);
    }

    private static string Escape(string text)
    {
        return text == null ? null : text.Replace("\n", "\\n");
    }
}
