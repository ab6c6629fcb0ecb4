/*
 * Translates the game's English text to Japanese at runtime and gives TextMeshPro a
 * Japanese-capable fallback font. Awake loads two tab-separated tables from the plugin's folder
 * into static dictionaries and then installs the Harmony hooks in Patches. Those hooks, and a
 * one-time sweep of loaded game data, all run text through TranslateText. TranslateText tries
 * exact, case-insensitive, whitespace-trimmed, per-paragraph and italic-tag lookups in that order.
 * Update keeps retrying font creation until it succeeds, then once a second attaches the font to
 * any newly loaded font assets.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.TextCore.LowLevel;
using UnityEngine.TextCore;

namespace ExocolonistJapanesePatch
{
    [BepInPlugin("com.antigravity.exocolonist.japanese", "Exocolonist Japanese Patch", "1.0.0")]
    public class ExocolonistJapanesePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Static so the static helpers and the Harmony patch methods can log; it is set first
        /// thing in Awake, before anything else writes to it.
        /// </summary>
        public static ManualLogSource LoggerInstance;
        
        /// <summary>
        /// Maps a text ID to its Japanese text, matched case-insensitively; an entry here beats any
        /// lookup by English text.
        /// </summary>
        public static Dictionary<string, string> LocIdDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// English text to Japanese, case-sensitive; for duplicate rows the last one read wins.
        /// </summary>
        public static Dictionary<string, string> ExactDict = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Same pairs matched case-insensitively; here the first row read for a key wins, because
        /// later duplicates are skipped.
        /// </summary>
        public static Dictionary<string, string> LowerDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Master entries of 4 to 35 characters, longest first, filled by LoadDictionaries.
        /// </summary>
        public static List<KeyValuePair<string, string>> PhraseList = new List<KeyValuePair<string, string>>();
        
        /// <summary>
        /// Stays null until TryCreateFallbackFont succeeds; callers use the null check to decide
        /// between creating the font and attaching it.
        /// </summary>
        public static TMP_FontAsset JaFallbackFont = null;
        /// <summary>
        /// Number of TMP font assets seen on the last attach pass; a rescan only happens when the
        /// current count differs.
        /// </summary>
        private static int lastFontCount = 0;
        /// <summary>
        /// Unscaled seconds since the last attach pass, so pausing or slowing game time does not
        /// delay it.
        /// </summary>
        private float timer = 0f;
        /// <summary>
        /// Ensures Update starts the full data sweep at most once.
        /// </summary>
        private static bool dataTranslated = false;

        private void Awake()
        {
            LoggerInstance = this.Logger;
            Logger.LogInfo("[ExocolonistJapanesePatch] Initializing...");
            
            // Runs before the patches are applied, so hooked methods already see loaded
            // dictionaries on their first call.
            LoadDictionaries();
            
            Harmony harmony = new Harmony("com.antigravity.exocolonist.japanese");
            // Applies the patch methods declared in the Patches class, with Harmony IDs matching
            // the plugin GUID.
            harmony.PatchAll(typeof(Patches));
            
            Logger.LogInfo("[ExocolonistJapanesePatch] Harmony patches applied.");
        }
        
        private void Update()
        {
            // While no font exists, the timer keeps growing and is ignored; font creation is
            // retried on every frame.
            timer += Time.unscaledDeltaTime;
            if (JaFallbackFont == null)
            {
                TryCreateFallbackFont();
            }
            else if (timer > 1.0f)
            {
                timer = 0f;
                AttachFallbackToAllFonts();
                
                // Waits until the card list is populated, so the sweep sees loaded data. The flag
                // is set before the call, so a failed sweep is not retried here.
                if (!dataTranslated && CardData.allCards != null && CardData.allCards.Count > 0)
                {
                    dataTranslated = true;
                    TranslateAllLoadedGameData();
                }
            }
        }

        /// <summary>
        /// Called from the TMP text setter hook, so a font can be created or attached as soon as
        /// any text is shown, not only on Update's schedule.
        /// </summary>
        public static void EnsureFallbackFont()
        {
            if (JaFallbackFont == null)
            {
                TryCreateFallbackFont();
            }
            else
            {
                AttachFallbackToAllFonts();
            }
        }

        public static void LoadDictionaries()
        {
            try
            {
                // Both tables are expected beside the plugin assembly; a missing file is skipped
                // without error.
                string dllDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                
                // 1. Load Loc IDs dictionary
                string locIdPath = Path.Combine(dllDir, "exocolonist_loc_id_ja.tsv");
                if (File.Exists(locIdPath))
                {
                    string[] lines = File.ReadAllLines(locIdPath, Encoding.UTF8);
                    foreach (string line in lines)
                    {
                        if (string.IsNullOrEmpty(line)) continue;
                        // Only the first tab splits the row, so the Japanese column may itself
                        // contain tabs. A row with no tab, or with a tab in position 0 (empty ID),
                        // is ignored.
                        int tabIdx = line.IndexOf('\t');
                        if (tabIdx > 0)
                        {
                            string id = line.Substring(0, tabIdx).Trim();
                            // Turns the two characters backslash and n into a real newline so the
                            // value matches the game's multi-line text; the ID is trimmed, the
                            // Japanese is not.
                            string ja = line.Substring(tabIdx + 1).Replace("\\n", "\n");
                            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(ja))
                            {
                                // Duplicate IDs overwrite, so the last row wins.
                                LocIdDict[id] = ja;
                            }
                        }
                    }
                }

                // 2. Load master fallback translations dictionary
                string dictPath = Path.Combine(dllDir, "exocolonist_ja_master.tsv");
                if (File.Exists(dictPath))
                {
                    string[] lines = File.ReadAllLines(dictPath, Encoding.UTF8);
                    foreach (string line in lines)
                    {
                        if (string.IsNullOrEmpty(line)) continue;
                        int tabIdx = line.IndexOf('\t');
                        if (tabIdx > 0)
                        {
                            // The English key is kept untrimmed so text that carries leading or
                            // trailing spaces can still match exactly.
                            string en = line.Substring(0, tabIdx).Replace("\\n", "\n");
                            string ja = line.Substring(tabIdx + 1).Replace("\\n", "\n");
                            
                            if (!string.IsNullOrEmpty(en) && !string.IsNullOrEmpty(ja))
                            {
                                ExactDict[en] = ja;
                                if (!LowerDict.ContainsKey(en))
                                {
                                    LowerDict[en] = ja;
                                }
                                
                                // Also registers a trimmed copy. For a row "  Open  " mapped to X,
                                // "Open" maps to the trimmed X unless ExactDict already holds
                                // "Open".
                                string trimEn = en.Trim();
                                string trimJa = ja.Trim();
                                if (trimEn.Length > 0 && !ExactDict.ContainsKey(trimEn))
                                {
                                    ExactDict[trimEn] = trimJa;
                                    if (!LowerDict.ContainsKey(trimEn))
                                    {
                                        LowerDict[trimEn] = trimJa;
                                    }
                                }
                            }
                        }
                    }
                }
                
                foreach (var kv in ExactDict)
                {
                    // Keeps only short single-line keys without braces or square brackets, and
                    // drops rows whose translation equals the source.
                    if (kv.Key.Length >= 4 && kv.Key.Length <= 35 && !kv.Key.Contains("\n") && !kv.Key.Contains("{") && !kv.Key.Contains("[") && kv.Key != kv.Value)
                    {
                        PhraseList.Add(kv);
                    }
                }
                // Sorted by key length, longest first, so the longest phrase is met before any
                // shorter phrase it contains.
                PhraseList.Sort((a, b) => b.Key.Length.CompareTo(a.Key.Length));
                
                LoggerInstance.LogInfo($"[ExocolonistJapanesePatch] Loaded {LocIdDict.Count} LocIDs and {ExactDict.Count} master text entries.");
            }
            catch (Exception ex)
            {
                // Any failure stops loading but keeps whatever entries were read before it.
                LoggerInstance.LogError("Error loading dictionaries: " + ex);
            }
        }

        private static void TryCreateFallbackFont()
        {
            try
            {
                // Returning when no TMP fonts are loaded yet leaves JaFallbackFont null, so Update
                // tries again on the next frame.
                TMP_FontAsset[] allFonts = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
                if (allFonts == null || allFonts.Length == 0) return;
                
                // Candidate system font files, checked in this order; the first one present is
                // used. If none exists, creation is skipped and retried later.
                string[] paths = new string[]
                {
                    @"C:\Windows\Fonts\YuGothM.ttc",
                    @"C:\Windows\Fonts\meiryo.ttc",
                    @"C:\Windows\Fonts\msgothic.ttc"
                };
                
                string systemFontPath = null;
                foreach (var p in paths)
                {
                    if (File.Exists(p))
                    {
                        systemFontPath = p;
                        break;
                    }
                }
                if (systemFontPath == null) return;

                Font baseFont = new Font(systemFontPath);
                // Keeping the source font across scene loads and hiding it from saving and
                // unloading means the dynamic atlas can still rasterize glyphs from it later.
                UnityEngine.Object.DontDestroyOnLoad(baseFont);
                baseFont.hideFlags = HideFlags.HideAndDontSave;

                // Borrows the atlas padding of the first game font with a positive value, falling
                // back to 5, so SDF edges look like the game's own fonts.
                int padding = 5;
                foreach (var f in allFonts)
                {
                    if (f != null && f.atlasPadding > 0)
                    {
                        padding = f.atlasPadding;
                        break;
                    }
                }

                // Sampling size 36, SDFAA rendering, a 2048x2048 atlas and dynamic population:
                // glyphs are rendered from the system font only when first requested, and the
                // final true allows extra atlas textures when one fills up.
                TMP_FontAsset jaFontFallback = TMP_FontAsset.CreateFontAsset(
                    baseFont, 
                    36, 
                    padding,
                    GlyphRenderMode.SDFAA, 
                    2048, 
                    2048, 
                    AtlasPopulationMode.Dynamic, 
                    true
                );

                if (jaFontFallback == null) return;

                jaFontFallback.name = "Exocolonist_JA_Fallback";
                UnityEngine.Object.DontDestroyOnLoad(jaFontFallback);
                jaFontFallback.hideFlags = HideFlags.HideAndDontSave;
                
                // FaceInfo is a struct, so it is copied, edited and assigned back; edits to the
                // copy alone would be lost.
                FaceInfo fInfo = jaFontFallback.faceInfo;
                fInfo.scale = 0.85f;
                fInfo.lineHeight = fInfo.pointSize * 1.15f;
                fInfo.ascentLine = fInfo.pointSize * 0.88f;
                fInfo.capLine = fInfo.pointSize * 0.78f;
                fInfo.meanLine = fInfo.pointSize * 0.58f;
                fInfo.descentLine = -fInfo.pointSize * 0.22f;
                jaFontFallback.faceInfo = fInfo;

                // Assigned only after setup is complete, so the null check elsewhere never sees a
                // half-built font.
                JaFallbackFont = jaFontFallback;
                LoggerInstance.LogInfo($"[ExocolonistJapanesePatch] Created Japanese fallback TMP_FontAsset from {systemFontPath} (padding={padding})");
                
                AttachFallbackToAllFonts();
            }
            catch (Exception ex)
            {
                LoggerInstance.LogError("Error creating fallback font: " + ex);
            }
        }

        private static void AttachFallbackToAllFonts()
        {
            if (JaFallbackFont == null) return;

            TMP_FontAsset[] allFonts = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
            // Skips the scan when the number of loaded font assets matches the last pass;
            // lastFontCount starts at 0, so the first call always scans.
            if (allFonts == null || allFonts.Length == lastFontCount) return; 

            int count = 0;
            foreach (var font in allFonts)
            {
                // Skips the fallback itself so it never lists itself as its own fallback.
                if (font == null || font == JaFallbackFont) continue;
                
                if (font.fallbackFontAssetTable == null)
                {
                    font.fallbackFontAssetTable = new List<TMP_FontAsset>();
                }
                
                // The Contains check keeps repeated passes from adding duplicates. Inserting at
                // index 0 puts the Japanese font ahead of any fallbacks the game already defines.
                if (!font.fallbackFontAssetTable.Contains(JaFallbackFont))
                {
                    font.fallbackFontAssetTable.Insert(0, JaFallbackFont);
                    count++;
                }
            }
            
            lastFontCount = allFonts.Length;
            if (count > 0)
            {
                LoggerInstance.LogInfo($"[ExocolonistJapanesePatch] Attached JA fallback font to {count} game fonts.");
            }
        }

        /// <summary>
        /// Short wrapper that returns null or empty input unchanged.
        /// </summary>
        public static string Tr(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            return TranslateText(s);
        }

        public static void SetField(object obj, string fieldName, object val)
        {
            if (obj == null) return;
            // Looks up a public or non-public instance field on the object's runtime type. It does
            // nothing when the object is null or the field is not found; a value of the wrong type
            // makes SetValue throw.
            FieldInfo f = obj.GetType().GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (f != null)
            {
                f.SetValue(obj, val);
            }
        }

        /// <summary>
        /// Rewrites text already held in the game's static data collections, so screens that read
        /// these fields directly show Japanese. Everything sits in one try block: an exception in
        /// one section skips all later sections.
        /// </summary>
        public static void TranslateAllLoadedGameData()
        {
            try
            {
                int translatedCount = 0;
                BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

                // 1. TextLocalized
                FieldInfo tlbByIdField = typeof(TextLocalized).GetField("textLocalizedByID", flags);
                // The ID table is read through reflection and is null-checked; if the field does
                // not exist, this section is skipped.
                Dictionary<string, TextLocalized> textLocalizedByID = tlbByIdField != null ? tlbByIdField.GetValue(null) as Dictionary<string, TextLocalized> : null;
                if (textLocalizedByID != null)
                {
                    FieldInfo tbLocField = typeof(TextLocalized).GetField("textByLocale", flags);
                    foreach (var kv in textLocalizedByID)
                    {
                        TextLocalized tl = kv.Value;
                        if (tl != null)
                        {
                            Dictionary<Locale, string> textByLocale = tbLocField != null ? tbLocField.GetValue(tl) as Dictionary<Locale, string> : null;
                            if (textByLocale != null)
                            {
                                // A text-ID match replaces the English locale slot outright;
                                // otherwise the English string goes through Tr and is stored only
                                // if it changed. Only TextLocalized entries that actually change
                                // are counted.
                                if (LocIdDict.TryGetValue(tl.textID, out string exactJa))
                                {
                                    // Writing into the English slot means the game's English
                                    // locale displays Japanese with no locale change.
                                    textByLocale[Locale.English] = exactJa;
                                    translatedCount++;
                                }
                                else if (textByLocale.ContainsKey(Locale.English))
                                {
                                    string en = textByLocale[Locale.English];
                                    string translated = Tr(en);
                                    if (translated != en)
                                    {
                                        textByLocale[Locale.English] = translated;
                                        translatedCount++;
                                    }
                                }
                            }
                        }
                    }
                }

                // 2. Chara
                if (Chara.allCharas != null)
                {
                    foreach (var chara in Chara.allCharas)
                    {
                        if (chara != null)
                        {
                            SetField(chara, "nickname", Tr(chara.nickname));
                            if (chara.facts != null)
                            {
                                // The keys are copied first, because assigning to a dictionary
                                // while enumerating its own Keys collection throws.
                                var keys = new List<CharaFact>(chara.facts.Keys);
                                foreach (var k in keys)
                                {
                                    chara.facts[k] = Tr(chara.facts[k]);
                                }
                            }
                            if (chara.fillbarDatas != null)
                            {
                                for (int i = 0; i < chara.fillbarDatas.Length; i++)
                                {
                                    // The element is read, edited and stored back, so the change
                                    // sticks even if the element type is a value type.
                                    var fd = chara.fillbarDatas[i];
                                    fd.labelLeft = Tr(fd.labelLeft);
                                    fd.labelRight = Tr(fd.labelRight);
                                    chara.fillbarDatas[i] = fd;
                                }
                            }
                            // Counted per object, whether or not any field actually changed, in
                            // this section and the ones below.
                            translatedCount++;
                        }
                    }
                }

                // 3. Locations
                if (Location.allLocations != null)
                {
                    foreach (var loc in Location.allLocations)
                    {
                        if (loc != null)
                        {
                            // Each value is read through the member, translated, then written back
                            // by field name through SetField.
                            SetField(loc, "locationName", Tr(loc.locationName));
                            translatedCount++;
                        }
                    }
                }

                // 4. Seasons
                if (Season.allSeasons != null)
                {
                    foreach (var sn in Season.allSeasons)
                    {
                        if (sn != null)
                        {
                            SetField(sn, "seasonName", Tr(sn.seasonName));
                            translatedCount++;
                        }
                    }
                }

                // 5. Biomes
                if (Biome.allBiomes != null)
                {
                    foreach (var bm in Biome.allBiomes)
                    {
                        if (bm != null)
                        {
                            SetField(bm, "biomeRegionName", Tr(bm.biomeRegionName));
                            translatedCount++;
                        }
                    }
                }

                // 6. Jobs
                if (Job.allJobs != null)
                {
                    foreach (var job in Job.allJobs)
                    {
                        if (job != null)
                        {
                            SetField(job, "jobName", Tr(job.jobName));
                            translatedCount++;
                        }
                    }
                }

                // 7. Perks
                if (Perk.allPerks != null)
                {
                    FieldInfo snippetsField = typeof(Perk).GetField("snippets", flags);
                    FieldInfo perkExtraField = typeof(Perk).GetField("perkExtraSnippet", flags);
                    foreach (var perk in Perk.allPerks)
                    {
                        if (perk != null)
                        {
                            SetField(perk, "perkName", Tr(perk.perkName));
                            SetField(perk, "description", Tr(perk.description));
                            if (perkExtraField != null)
                            {
                                // The extra snippet is read and written through reflection and
                                // left alone when null or empty.
                                string extra = perkExtraField.GetValue(perk) as string;
                                if (!string.IsNullOrEmpty(extra)) perkExtraField.SetValue(perk, Tr(extra));
                            }
                            if (snippetsField != null)
                            {
                                string[] snippets = snippetsField.GetValue(perk) as string[];
                                if (snippets != null)
                                {
                                    for (int i = 0; i < snippets.Length; i++)
                                    {
                                        // The array is edited in place, so the Perk's own array
                                        // gets the translated strings.
                                        snippets[i] = Tr(snippets[i]);
                                    }
                                }
                            }
                            translatedCount++;
                        }
                    }
                }

                // 8. Status
                if (Status.allStatuses != null)
                {
                    foreach (var st in Status.allStatuses)
                    {
                        if (st != null)
                        {
                            SetField(st, "statusName", Tr(st.statusName));
                            SetField(st, "description", Tr(st.description));
                            SetField(st, "effect", Tr(st.effect));
                            translatedCount++;
                        }
                    }
                }

                // 9. Ending
                if (Ending.allEndings != null)
                {
                    foreach (var en in Ending.allEndings)
                    {
                        if (en != null)
                        {
                            SetField(en, "endingName", Tr(en.endingName));
                            SetField(en, "preamble", Tr(en.preamble));
                            translatedCount++;
                        }
                    }
                }

                // 10. Cheevo
                if (Cheevo.allCheevos != null)
                {
                    foreach (var ch in Cheevo.allCheevos)
                    {
                        if (ch != null)
                        {
                            SetField(ch, "cheevoName", Tr(ch.cheevoName));
                            SetField(ch, "description", Tr(ch.description));
                            translatedCount++;
                        }
                    }
                }

                // 11. CardData
                if (CardData.allCards != null)
                {
                    foreach (var card in CardData.allCards)
                    {
                        if (card != null)
                        {
                            SetField(card, "cardName", Tr(card.cardName));
                            translatedCount++;
                        }
                    }
                }

                // 12. CardAbilityType & BattleBonus & BattleCondition & Collectible
                FieldInfo allAbField = typeof(CardAbilityType).GetField("allAbilities", flags);
                // The ability list is reached through reflection; if the field is missing or holds
                // some other type, this block is skipped.
                List<CardAbilityType> abList = allAbField != null ? allAbField.GetValue(null) as List<CardAbilityType> : null;
                if (abList != null)
                {
                    foreach (var ab in abList)
                    {
                        if (ab != null)
                        {
                            SetField(ab, "abilityName", Tr(ab.abilityName));
                            SetField(ab, "text", Tr(ab.text));
                            SetField(ab, "tooltip", Tr(ab.tooltip));
                            SetField(ab, "singularTooltip", Tr(ab.singularTooltip));
                            SetField(ab, "negativeTooltip", Tr(ab.negativeTooltip));
                            SetField(ab, "gearTooltip", Tr(ab.gearTooltip));
                            translatedCount++;
                        }
                    }
                }

                if (BattleBonus.allBonuses != null)
                {
                    foreach (var bb in BattleBonus.allBonuses)
                    {
                        if (bb != null)
                        {
                            SetField(bb, "bonusName", Tr(bb.bonusName));
                            translatedCount++;
                        }
                    }
                }

                if (BattleCondition.allConditions != null)
                {
                    foreach (var bc in BattleCondition.allConditions)
                    {
                        if (bc != null)
                        {
                            SetField(bc, "conditionName", Tr(bc.conditionName));
                            translatedCount++;
                        }
                    }
                }

                if (Collectible.allCollectibles != null)
                {
                    foreach (var col in Collectible.allCollectibles)
                    {
                        if (col != null)
                        {
                            SetField(col, "collectibleName", Tr(col.collectibleName));
                            SetField(col, "collectibleNamePlural", Tr(col.collectibleNamePlural));
                            translatedCount++;
                        }
                    }
                }

                LoggerInstance.LogInfo($"[ExocolonistJapanesePatch] Translated {translatedCount} in-memory data objects!");
            }
            catch (Exception ex)
            {
                LoggerInstance.LogError("Error translating game data: " + ex);
            }
        }

        /// <summary>
        /// Only the ASCII ranges A-Z and a-z count. Text with no Latin letters, such as "123" or
        /// text already in Japanese, returns false.
        /// </summary>
        public static bool HasAsciiLetters(string s)
        {
            if (string.IsNullOrEmpty(s)) return false;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z')) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns input unchanged when it has no ASCII letters; this also makes a second pass over
        /// already translated text cheap.
        /// </summary>
        public static string TranslateText(string input)
        {
            if (string.IsNullOrEmpty(input) || !HasAsciiLetters(input)) return input;

            // The exact, case-sensitive match is tried before the case-insensitive one, so a row
            // whose case matches exactly wins.
            if (ExactDict.TryGetValue(input, out string val)) return val;
            if (LowerDict.TryGetValue(input, out val)) return val;

            string trim = input.Trim();
            if (trim.Length > 0)
            {
                if (ExactDict.TryGetValue(trim, out val) || LowerDict.TryGetValue(trim, out val))
                {
                    // The first occurrence of the trimmed text starts right after the leading
                    // whitespace, so the original padding is kept. For "  Hello\n", idx is 2 and
                    // the result is two spaces, the translation, then the newline.
                    int idx = input.IndexOf(trim, StringComparison.Ordinal);
                    return input.Substring(0, idx) + val + input.Substring(idx + trim.Length);
                }
            }

            if (input.Contains("\n\n"))
            {
                // Text split on blank lines is translated paragraph by paragraph; unmatched
                // paragraphs stay English, and the result is joined with the same separator.
                string[] paragraphs = input.Split(new[] { "\n\n" }, StringSplitOptions.None);
                if (paragraphs.Length > 1)
                {
                    bool changed = false;
                    for (int i = 0; i < paragraphs.Length; i++)
                    {
                        string translated = TranslateParagraph(paragraphs[i]);
                        if (translated != paragraphs[i])
                        {
                            paragraphs[i] = translated;
                            changed = true;
                        }
                    }
                    // If no paragraph changed, control falls through and the whole text goes
                    // through TranslateParagraph, which can still match an italic wrapper around
                    // the full block.
                    if (changed) return string.Join("\n\n", paragraphs);
                }
            }

            // Single-paragraph text, and multi-paragraph text where nothing matched, both end
            // here.
            return TranslateParagraph(input);
        }

        private static string TranslateParagraph(string p)
        {
            // Repeats TranslateText's exact, case-insensitive and trimmed lookups, so a lone
            // paragraph from a split gets the same treatment.
            if (string.IsNullOrEmpty(p) || !HasAsciiLetters(p)) return p;

            if (ExactDict.TryGetValue(p, out string val)) return val;
            if (LowerDict.TryGetValue(p, out val)) return val;

            string trim = p.Trim();
            if (trim.Length > 0)
            {
                if (ExactDict.TryGetValue(trim, out val) || LowerDict.TryGetValue(trim, out val))
                {
                    int idx = p.IndexOf(trim, StringComparison.Ordinal);
                    return p.Substring(0, idx) + val + p.Substring(idx + trim.Length);
                }
            }

            // The regex runs only when the text contains '<' or '_', the characters an italic
            // wrapper or underscore-marked entry would involve.
            if (trim.Contains("<") || trim.Contains("_"))
            {
                // Anchored and Singleline: the whole trimmed text must be wrapped in one italic
                // tag pair, and the inner text may span lines. The greedy group runs from the
                // first opening tag to the last closing tag.
                Match iTagMatch = Regex.Match(trim, @"^<i>(.*)</i>$", RegexOptions.Singleline);
                if (iTagMatch.Success)
                {
                    string inner = iTagMatch.Groups[1].Value;
                    // The inner text is looked up as-is, case-insensitively, then exactly with
                    // underscores on both sides. For "<i>Hello</i>" with a master key "_Hello_",
                    // that row's value is used.
                    if (ExactDict.TryGetValue(inner, out val) || LowerDict.TryGetValue(inner, out val) || ExactDict.TryGetValue("_" + inner + "_", out val))
                    {
                        // Underscores at both ends of the translation are stripped before it is
                        // rewrapped in italic tags; on this path the whitespace around the trimmed
                        // text is not added back.
                        return "<i>" + val.Trim('_') + "</i>";
                    }
                }
            }

            return p;
        }
    }

    public static class Patches
    {
        /// <summary>
        /// Runs the full data sweep each time the game finishes loading its data, on top of
        /// Update's one-time sweep; text with no Latin letters left is skipped on later passes.
        /// </summary>
        [HarmonyPatch(typeof(ParserData), "LoadAllData")]
        [HarmonyPostfix]
        public static void Postfix_ParserData_LoadAllData()
        {
            ExocolonistJapanesePlugin.TranslateAllLoadedGameData();
        }

        [HarmonyPatch(typeof(TextLocalized), "GetText", new Type[] { typeof(Locale) })]
        [HarmonyPostfix]
        public static void Postfix_TextLocalized_GetText(TextLocalized __instance, ref string __result)
        {
            // A text-ID match in the ID table wins; otherwise the returned English is passed
            // through TranslateText.
            if (__instance != null && !string.IsNullOrEmpty(__instance.textID) && ExocolonistJapanesePlugin.LocIdDict.TryGetValue(__instance.textID, out string exactJa))
            {
                __result = exactJa;
            }
            else if (!string.IsNullOrEmpty(__result))
            {
                __result = ExocolonistJapanesePlugin.TranslateText(__result);
            }
        }

        /// <summary>
        /// This hook translates the text argument before the filter runs, and the postfix below
        /// translates its result. Harmony binds the parameter by name, so it must be named text to
        /// match the patched method.
        /// </summary>
        [HarmonyPatch(typeof(TextFilter), "FilterResultText")]
        [HarmonyPrefix]
        public static void Prefix_TextFilter_FilterResultText(ref string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                text = ExocolonistJapanesePlugin.TranslateText(text);
            }
        }

        [HarmonyPatch(typeof(TextFilter), "FilterResultText")]
        [HarmonyPostfix]
        public static void Postfix_TextFilter_FilterResultText(ref string __result)
        {
            if (!string.IsNullOrEmpty(__result))
            {
                // Translates the filter's output too, covering text the filter produced that did
                // not match before filtering.
                __result = ExocolonistJapanesePlugin.TranslateText(__result);
            }
        }

        [HarmonyPatch(typeof(TMP_Text), "set_text")]
        [HarmonyPrefix]
        public static void Prefix_TMP_Text_set_text(ref string value)
        {
            // Every text assignment first makes sure the fallback font exists or is attached, so
            // Japanese glyphs can render when this text is drawn.
            ExocolonistJapanesePlugin.EnsureFallbackFont();
            if (!string.IsNullOrEmpty(value))
            {
                // Translating the value before the setter runs means TMP stores and lays out the
                // Japanese string.
                value = ExocolonistJapanesePlugin.TranslateText(value);
            }
        }
    }
}
