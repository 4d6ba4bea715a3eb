// Stand-in for the two HarmonyX calls that Lib.Harmony lacks; both hand on to Lib.Harmony's own
// patching.
using System;

namespace HarmonyLib
{
    public static class HarmonyXShim
    {
        extension(Harmony)
        {
            /// <summary>Patches the attributed methods of one class under a new Harmony instance.</summary>
            public static Harmony CreateAndPatchAll(Type type, string harmonyInstanceId = null)
            {
                var harmony = new Harmony(harmonyInstanceId ?? "harmony-auto-" + Guid.NewGuid());
                harmony.CreateClassProcessor(type).Patch();
                return harmony;
            }
        }

        extension(Harmony harmony)
        {
            /// <summary>Removes every patch made by this instance, and only those.</summary>
            public void UnpatchSelf() => harmony.UnpatchAll(harmony.Id);
        }
    }
}
