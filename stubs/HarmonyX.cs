/*
 * Stand-in for the one HarmonyX member the plug-in calls that Lib.Harmony names otherwise: the
 * loader's HarmonyX has Harmony.UnpatchSelf(), which Lib.Harmony spells UnpatchAll(id).
 */
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        /// <summary>Removes only this instance's patches: UnpatchAll with no id would remove every owner's.</summary>
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
