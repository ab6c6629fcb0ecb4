// Stand-in for the Unity engine: only the members the plugin uses. Nothing is rendered and there
// are no scenes; the example host sets Time.unscaledDeltaTime and calls Update as Unity's frames do.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0,
        HideAndDontSave = 61
    }

    public class Object
    {
        // Every object created is live until it is collected, as loaded assets are until unloaded.
        private static readonly List<WeakReference<Object>> liveObjects = new List<WeakReference<Object>>();

        public string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public Object()
        {
            lock (liveObjects)
            {
                liveObjects.Add(new WeakReference<Object>(this));
            }
        }

        // Without scenes there is nothing to unload, so there is nothing to keep an object from.
        public static void DontDestroyOnLoad(Object target)
        {
        }

        internal static T[] FindAll<T>() where T : Object
        {
            List<T> found = new List<T>();
            lock (liveObjects)
            {
                liveObjects.RemoveAll(reference => !reference.TryGetTarget(out _));
                foreach (WeakReference<Object> reference in liveObjects)
                {
                    if (reference.TryGetTarget(out Object target) && target is T match)
                    {
                        found.Add(match);
                    }
                }
            }
            return found.ToArray();
        }
    }

    public class MonoBehaviour : Object
    {
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Object.FindAll<T>();
        }
    }

    public static class Time
    {
        // Set by the host before each frame.
        public static float unscaledDeltaTime { get; set; }
    }

    public class Font : Object
    {
        // The font file is only named here; glyphs are never rasterised.
        public string path { get; }

        public Font(string path)
        {
            this.path = path;
            name = System.IO.Path.GetFileNameWithoutExtension(path);
        }
    }
}

namespace UnityEngine.TextCore
{
    public struct FaceInfo
    {
        public int pointSize;
        public float scale;
        public float lineHeight;
        public float ascentLine;
        public float capLine;
        public float meanLine;
        public float descentLine;
    }
}

namespace UnityEngine.TextCore.LowLevel
{
    public enum GlyphRenderMode
    {
        SDFAA = 4169
    }
}
