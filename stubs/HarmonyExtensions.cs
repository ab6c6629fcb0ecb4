// Bridge for BepInEx's Harmony fork, which has a Harmony.PatchAll(Type) overload that the real
// Lib.Harmony package lacks. It hands on to Lib.Harmony's own class processor.
using System;

namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type)
        {
            harmony.CreateClassProcessor(type).Patch();
        }
    }
}
