using HarmonyLib;
using RoR2;
using RoR2.Achievements;
using RoR2.UI;
using RoR2.UI.LogBook;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace AchievementDisabler
{
    /// <summary>
    /// Records skill-variant unlockables as soon as the catalog is filled. A variant later removed
    /// from its family is still known as a skill reward in Recompute.
    /// </summary>
    [HarmonyPatch(typeof(RoR2.Skills.SkillCatalog), "SetSkillFamilies")]
    static class SkillSnapshotPatch
    {
        static void Postfix()
        {
            try
            {
                foreach (var family in RoR2.Skills.SkillCatalog.allSkillFamilies)
                {
                    if (!family || family.variants == null) continue;
                    foreach (var variant in family.variants)
                        if (variant.unlockableDef) Plugin.ContentUnlockables.Add(variant.unlockableDef.cachedName);
                }
            }
            catch (Exception e) { Plugin.Log.LogError(e); }
        }
    }

    // Hides disabled achievements from the achievement list.
    [HarmonyPatch(typeof(AchievementListPanelController), "Rebuild")]
    static class ListPatch
    {
        static Predicate<string> pred;

        static readonly AccessTools.FieldRef<List<string>> Sorted = AccessTools.StaticFieldRefAccess<List<string>>(
            AccessTools.Field(typeof(AchievementListPanelController), "sortedAchievementIdentifiers"));
        static readonly MethodInfo BuildOrder = AccessTools.Method(typeof(AchievementListPanelController), "BuildAchievementListOrder");

        // Builds the full order again, then takes the hidden achievements out of it, so one turned
        // back on shows again at the next Rebuild.
        static void Prefix()
        {
            try
            {
                BuildOrder.Invoke(null, null);
                Sorted().RemoveAll(pred ?? (pred = Plugin.IsHidden));
            }
            catch (Exception e) { Plugin.Log.LogError(e); }
        }
    }

    // Stops disabled achievements being selected in the logbook.
    [HarmonyPatch(typeof(LogBookController), "CanSelectAchievementEntry")]
    static class LogbookPatch
    {
        static void Postfix(AchievementDef __0, ref bool __result)
        {
            // Only turns true into false, so an entry the game already refuses stays refused.
            if (__result && __0 != null && Plugin.IsHidden(__0.identifier)) __result = false;
        }
    }

    // Stops earning a disabled achievement. Prefix lets the vanilla grant go through when the setting is off.
    [HarmonyPatch(typeof(BaseAchievement), "Grant")]
    static class GrantPatch
    {
        static bool Prefix(BaseAchievement __instance)
        {
            // Returning false skips the original Grant. IsHidden also covers rewards judged
            // unobtainable, so those can't be earned either while BlockUnlock is on.
            return !(Plugin.BlockUnlock.Value && __instance.achievementDef != null && Plugin.IsHidden(__instance.achievementDef.identifier));
        }
    }
}
