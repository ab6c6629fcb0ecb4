// Stand-in for BepInEx 5, the plugin loader that runs inside the game: only the members the
// plugin uses. The loader itself is not rebuilt; the example host creates the plugin instead.
using System;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected Logging.ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            // The log source is named after the plugin, as the loader names it.
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new Logging.ManualLogSource(metadata != null ? metadata.Name : GetType().Name);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void LogInfo(object data)
        {
            Console.WriteLine($"[Info   :{SourceName}] {data}");
        }

        public void LogError(object data)
        {
            Console.WriteLine($"[Error  :{SourceName}] {data}");
        }
    }
}
