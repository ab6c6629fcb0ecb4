// Starts the plugin as BepInEx and Unity do, with each test's own tables beside the plugin's DLL,
// and puts back the shipped tables and the process-wide state between tests.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using ExocolonistJapanesePatch;
using HarmonyLib;
using UnityEngine;
using Xunit;

// Harmony's patches, the plugin's tables and the live Unity objects are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExocolonistJapanesePatch.Tests
{
    public abstract class PluginHost : IDisposable
    {
        // On Linux the plugin's Windows font path is a plain file name in the working folder.
        protected const string FontFile = @"C:\Windows\Fonts\msgothic.ttc";
        private const BindingFlags AnyStatic = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly string pluginFolder = Path.GetDirectoryName(typeof(ExocolonistJapanesePlugin).Assembly.Location);
        private static readonly string[] tableNames = { "exocolonist_loc_id_ja.tsv", "exocolonist_ja_master.tsv" };
        private static readonly string[] shippedTables = Array.ConvertAll(tableNames, name => File.ReadAllText(Path.Combine(pluginFolder, name)));

        protected ExocolonistJapanesePlugin Plugin;

        // Writes both tables (null leaves that table out), starts a fresh plugin and returns its log.
        protected string Start(string locIdTable, string masterTable)
        {
            new Harmony("com.antigravity.exocolonist.japanese").UnpatchAll("com.antigravity.exocolonist.japanese");
            ExocolonistJapanesePlugin.LocIdDict.Clear();
            ExocolonistJapanesePlugin.ExactDict.Clear();
            ExocolonistJapanesePlugin.LowerDict.Clear();
            ExocolonistJapanesePlugin.PhraseList.Clear();
            ExocolonistJapanesePlugin.JaFallbackFont = null;
            typeof(ExocolonistJapanesePlugin).GetField("lastFontCount", AnyStatic).SetValue(null, 0);
            typeof(ExocolonistJapanesePlugin).GetField("dataTranslated", AnyStatic).SetValue(null, false);
            foreach (Type type in new[] { typeof(TextLocalized), typeof(CardAbilityType), typeof(Chara), typeof(Location), typeof(Season), typeof(Biome), typeof(Job), typeof(Perk), typeof(Status), typeof(Ending), typeof(Cheevo), typeof(CardData), typeof(BattleBonus), typeof(BattleCondition), typeof(Collectible) })
            {
                foreach (FieldInfo field in type.GetFields(AnyStatic))
                {
                    (field.GetValue(null) as IDictionary)?.Clear();
                    (field.GetValue(null) as IList)?.Clear();
                }
            }
            // Fonts of earlier tests are no longer referenced, so they stop being live objects.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            WriteTable(0, locIdTable);
            WriteTable(1, masterTable);
            Plugin = new ExocolonistJapanesePlugin();
            return Capture(() => Plugin.GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Plugin, null));
        }

        // Runs frames as Unity does and returns what the plugin logged meanwhile.
        protected string Frames(int count, float secondsEach)
        {
            MethodInfo update = Plugin.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic);
            return Capture(() =>
            {
                for (int i = 0; i < count; i++)
                {
                    Time.unscaledDeltaTime = secondsEach;
                    update.Invoke(Plugin, null);
                }
            });
        }

        protected static string Capture(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }

        private static void WriteTable(int index, string content)
        {
            string path = Path.Combine(pluginFolder, tableNames[index]);
            if (content == null)
            {
                File.Delete(path);
            }
            else
            {
                File.WriteAllText(path, content);
            }
        }

        public void Dispose()
        {
            File.Delete(FontFile);
            WriteTable(0, shippedTables[0]);
            WriteTable(1, shippedTables[1]);
        }
    }
}
