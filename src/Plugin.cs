/*
 * Sets up the plugin: binds every setting, applies the attribute-marked Harmony patches and the
 * hooks other classes need, and schedules work for when the game finishes loading. At load, Build
 * creates one config toggle per achievement. Recompute then turns those toggles, and optionally
 * the skin and skill rewards no longer present, into the Hidden set. Patches query that set
 * through IsHidden, which first runs a pending Recompute when Dirty is set. Setting changes call
 * Recompute directly, and each call swaps in a newly built set.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using RoR2;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace AchievementDisabler
{
    [BepInPlugin("evrotor.achievementdisabler", "Content Curator", "1.2.0")]
    public class Plugin : BaseUnityPlugin
    {
        internal static BepInEx.Logging.ManualLogSource Log;
        internal static ConfigEntry<bool> HideUnobtainable;
        internal static ConfigEntry<bool> BlockUnlock;
        /// <summary>
        /// Achievement identifier to its toggle, filled by Build and read by Recompute.
        /// </summary>
        internal static readonly Dictionary<string, ConfigEntry<bool>> PerAchievement = new Dictionary<string, ConfigEntry<bool>>();
        /// <summary>
        /// Recompute replaces this set as a whole instead of editing it in place.
        /// </summary>
        internal static HashSet<string> Hidden = new HashSet<string>();
        /// <summary>
        /// Names of unlockables known to reward a skin or skill variant, gathered when skill
        /// families are set up and by NoteSkins; the code here only adds to it.
        /// </summary>
        internal static readonly HashSet<string> ContentUnlockables = new HashSet<string>();
        internal static bool Ready;
        /// <summary>
        /// Set at the end of Build, so the first IsHidden call after that runs Recompute once
        /// achievements exist.
        /// </summary>
        internal static bool Dirty;
        static ConfigFile cfg;

        void Awake()
        {
            Log = Logger;
            cfg = Config;
            HideUnobtainable = Config.Bind("00-General", "Hide achievements for removed skins and skills", false,
                "Also hide achievements whose skin or skill reward no longer exists in the game (for example, removed with Content Disabler).");
            BlockUnlock = Config.Bind("00-General", "Disabled achievements cannot be unlocked", true,
                "When true, a disabled achievement can't be earned. When false, it is only hidden from the lists.");
            // Applies every class marked with HarmonyPatch in this assembly. The hooks below are
            // patched by hand, each in its own try, so a method missing from the game turns off
            // only that one feature.
            new Harmony("evrotor.achievementdisabler").PatchAll(typeof(Plugin).Assembly);
            RecipeCleanup.Enabled = Config.Bind("02-Recipes", "Remove recipes for disabled content", true,
                "Removes crafting recipes that make or use an item or equipment turned off in Content Disabler, so they no longer show in the logbook or at the Wandering CHEF.");
            EliteTuning.Health = Config.Bind("03-Elites", "Empyrean health multiplier", 1.0f,
                "Multiplies the health boost of Empyrean elites (enemies only). 1 = unchanged. Host only.");
            EliteTuning.Damage = Config.Bind("03-Elites", "Empyrean damage multiplier", 1.0f,
                "Multiplies the damage boost of Empyrean elites (enemies only). 1 = unchanged. Host only.");
            // These handlers read game catalogs, so they wait for onLoad instead of running in
            // Awake.
            RoR2Application.onLoad += EliteTuning.Apply;
            LunarLook.Enabled = Config.Bind("04-Visuals", "His Resentment uses the lunar look", true,
                "Gives Enemies Returns' His Resentment the blue lunar glow, highlight and name color instead of orange. Visual only: it is not treated as a lunar equipment.");
            RoR2Application.onLoad += LunarLook.Apply;
            ModelSizes.List = Config.Bind("06-Sizes", "Model size overrides", "",
                "Comma-separated BodyName=scale pairs (e.g. DemineurBody=3). Scales the enemy's model and hurtboxes directly, for enemies Size Scaler can't resize. Everyone should use the same values.");
            CharacterBody.onBodyStartGlobal += ModelSizes.OnBodyStart;
            // The lambda drops the Run argument because Apply takes none.
            Run.onRunStartGlobal += (_) => FamilyCompat.Apply();
            DisabledEnemies.List = Config.Bind("05-Enemies", "Disabled enemies", "",
                "Comma-separated body names (e.g. AssassinBody). Listed enemies never spawn and have no logbook page. Host decides spawns; the logbook part is per player.");
            try
            {
                new Harmony("evrotor.achievementdisabler").Patch(
                    AccessTools.Method(typeof(RoR2.DirectorCard), "IsAvailable"),
                    postfix: new HarmonyMethod(typeof(DisabledEnemies), "CardPostfix"));
                new Harmony("evrotor.achievementdisabler").Patch(
                    AccessTools.Method(typeof(RoR2.UI.LogBook.LogBookController), "BuildMonsterEntries"),
                    postfix: new HarmonyMethod(typeof(DisabledEnemies), "LogbookPostfix"));
            }
            catch (Exception e) { Log.LogError("Disabled enemies hook failed: " + e); }
            try
            {
                new Harmony("evrotor.achievementdisabler").Patch(
                    AccessTools.Method(typeof(RoR2.PickupDisplay), "RebuildModel"),
                    postfix: new HarmonyMethod(typeof(LunarLook), "DisplayPostfix"));
            }
            catch (Exception e) { Log.LogError("Lunar look hook failed: " + e); }
            try
            {
                new Harmony("evrotor.achievementdisabler").Patch(
                    AccessTools.Method(typeof(RoR2.CraftableCatalog), "SetCraftableDefs"),
                    prefix: new HarmonyMethod(typeof(RecipeCleanup), "Prefix"));
            }
            catch (Exception e) { Log.LogError("Recipe cleanup hook failed: " + e); }
            try
            {
                new Harmony("evrotor.achievementdisabler").Patch(
                    AccessTools.Method(typeof(RoR2.RecipeIngredient), "Validate", new Type[] { typeof(RoR2.PickupIndex) }),
                    postfix: new HarmonyMethod(typeof(RecipeCleanup), "IngredientPostfix"));
            }
            catch (Exception e) { Log.LogError("Ingredient cleanup hook failed: " + e); }
            RoR2Application.onLoad += Build;
        }

        // Builds one on/off setting per achievement. Done at load so all configuration is in the config file from the start.
        static void Build()
        {
            try
            {
                // Autosave is paused so each Bind doesn't write the file; one Save follows the
                // loop.
                cfg.SaveOnConfigSet = false;
                foreach (var def in AchievementManager.allAchievementDefs)
                {
                    if (def == null || string.IsNullOrEmpty(def.identifier)) continue;
                    // Uses the English name for the description whatever language is selected.
                    string displayName = Language.GetString(def.nameToken ?? "", "en");
                    // Key strips characters the config key can't hold, and each new toggle
                    // defaults to off.
                    var entry = cfg.Bind("01-Achievements", Key(def.identifier), false, "Disable achievement: " + Clean(displayName));
                    PerAchievement[def.identifier] = entry;
                    // Flipping any toggle rebuilds Hidden at once.
                    entry.SettingChanged += (s, e) => Recompute();
                }
                cfg.Save();
                cfg.SaveOnConfigSet = true;
                HideUnobtainable.SettingChanged += (s, e) => Recompute();
                Dirty = true;
            }
            catch (Exception e) { Log.LogError(e); }
        }

        internal static void Recompute()
        {
            var result = new HashSet<string>();
            foreach (var kv in PerAchievement)
                if (kv.Value.Value) result.Add(kv.Key);

            if (HideUnobtainable.Value)
            {
                NoteSkins();
                var live = LiveUnlockables();
                foreach (var def in AchievementManager.allAchievementDefs)
                {
                    string reward = def == null ? null : def.unlockableRewardIdentifier;
                    if (string.IsNullOrEmpty(reward)) continue;
                    // A reward counts as a skin or skill unlock when it starts with Skins. or
                    // Skills. or appears in ContentUnlockables; other rewards are never hidden by
                    // this rule.
                    bool variant = reward.StartsWith("Skins.") || reward.StartsWith("Skills.") || ContentUnlockables.Contains(reward);
                    // Hidden only when no body skin or skill family still references the reward.
                    // For example, a Skins.X reward whose skin was removed from every body is
                    // absent from live, so its achievement is hidden.
                    if (variant && !live.Contains(reward)) result.Add(def.identifier);
                }
            }
            Hidden = result;
            Ready = true;
            Log.LogInfo("Hiding " + result.Count + " achievement(s).");
        }

        internal static void NoteSkins()
        {
            // FindObjectsOfTypeAll returns loaded SkinDef assets even when no body's skin list
            // includes them, so a removed skin's unlockable is still recorded here.
            foreach (var skin in Resources.FindObjectsOfTypeAll<SkinDef>())
                if (skin && skin.unlockableDef) ContentUnlockables.Add(skin.unlockableDef.cachedName);
        }

        // Unlockables that still exist on body skins and skill variants.
        static HashSet<string> LiveUnlockables()
        {
            var set = new HashSet<string>();
            // Only skins listed on a body model's ModelSkinController count as live.
            foreach (var body in BodyCatalog.allBodyPrefabs)
            {
                var loc = body ? body.GetComponent<ModelLocator>() : null;
                var skins = loc && loc.modelTransform ? loc.modelTransform.GetComponent<ModelSkinController>() : null;
                if (!skins || skins.skins == null) continue;
                foreach (var skin in skins.skins)
                    if (skin && skin.unlockableDef) set.Add(skin.unlockableDef.cachedName);
            }
            foreach (var family in RoR2.Skills.SkillCatalog.allSkillFamilies)
            {
                if (!family || family.variants == null) continue;
                foreach (var variant in family.variants)
                    if (variant.unlockableDef) set.Add(variant.unlockableDef.cachedName);
            }
            return set;
        }

        internal static void EnsureReady()
        {
            if (!Dirty) return;
            // Cleared before Recompute runs, so a Recompute that throws is not retried on every
            // call.
            Dirty = false;
            try { Recompute(); } catch (Exception e) { Log.LogError(e); }
        }

        internal static bool IsHidden(string id)
        {
            EnsureReady();
            // A null id is never hidden.
            return id != null && Hidden.Contains(id);
        }

        static string Key(string s)
        {
            char[] bad = { '=', '\n', '\t', '\\', '"', '\'', '[', ']' };
            // Drops every listed character, so Foo[Bar]=1 becomes FooBar1.
            return new string(s.Where(c => Array.IndexOf(bad, c) < 0).ToArray());
        }

        static string Clean(string s)
        {
            // Turns line breaks into spaces so the description stays on one line; null becomes an
            // empty string.
            return (s ?? "").Replace('\n', ' ').Replace('\r', ' ');
        }
    }
}
