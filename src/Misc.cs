/*
 * Holds four separate tweaks, each driven by config entries that Plugin.Awake binds and wires up.
 * The Empyrean tuning and the lunar look run when the game finishes loading and change catalog
 * definitions in place. Model sizes are applied each time a body starts. The enemy filter and the
 * lunar particle swap are Harmony postfixes that change a vanilla method's result or object after
 * it runs. The list-based settings are parsed on first use and then cached in static fields, so
 * later edits to them are not read again.
 */
using BepInEx;
using RoR2;
using System;
using System.Collections.Generic;
using System.IO;
using HarmonyLib;
using UnityEngine;

namespace AchievementDisabler
{
    // Scales the health and damage boost of Empyrean elite tiers.
    static class EliteTuning
    {
        internal static BepInEx.Configuration.ConfigEntry<float> Health;
        internal static BepInEx.Configuration.ConfigEntry<float> Damage;

        internal static void Apply()
        {
            try
            {
                float health = Health.Value;
                float damage = Damage.Value;
                // With both multipliers at 1 every coefficient would stay the same, so the catalog
                // scan is skipped.
                if (health == 1f && damage == 1f) return;
                int tuned = 0;
                for (int i = 0; i < EliteCatalog.eliteCount; i++)
                {
                    var elite = EliteCatalog.GetEliteDef((EliteIndex)i);
                    // Only tiers whose affix equipment asset is named exactly AffixEmpyrean are
                    // changed; null elites and tiers without an affix equipment are skipped.
                    if (!elite || !elite.eliteEquipmentDef || elite.eliteEquipmentDef.name != "AffixEmpyrean") continue;
                    // Multiplies the stored coefficient in place, so a health boost of 4 with a
                    // setting of 2 becomes 8.
                    elite.healthBoostCoefficient *= health;
                    elite.damageBoostCoefficient *= damage;
                    tuned++;
                }
                Plugin.Log.LogInfo("Tuned " + tuned + " Empyrean elite tier(s).");
            }
            catch (Exception e) { Plugin.Log.LogError(e); }
        }
    }

    // Changes His Resentment's colours to the lunar version.
    static class LunarLook
    {
        internal static BepInEx.Configuration.ConfigEntry<bool> Enabled;
        internal const string Equip = "ER_MithrixHammer";
        /// <summary>
        /// Stays PickupIndex.none until Apply finds the equipment, and DisplayPostfix reads none as
        /// nothing to restyle.
        /// </summary>
        internal static PickupIndex target = PickupIndex.none;

        internal static void Apply()
        {
            try
            {
                if (!Enabled.Value) return;
                var equip = EquipmentCatalog.FindEquipmentIndex(Equip);
                // When no equipment of that name is registered, the lookup returns None and
                // nothing is changed.
                if (equip == EquipmentIndex.None) return;
                var def = EquipmentCatalog.GetEquipmentDef(equip);
                def.colorIndex = ColorCatalog.ColorIndex.LunarItem;
                // target is set before the pickup null check, so the display postfix can still
                // match this pickup even when its colours can't be changed.
                target = PickupCatalog.FindPickupIndex(equip);
                var pickup = PickupCatalog.GetPickupDef(target);
                if (pickup == null) return;
                pickup.baseColor = (Color)ColorCatalog.GetColor(ColorCatalog.ColorIndex.LunarItem);
                pickup.darkColor = (Color)ColorCatalog.GetColor(ColorCatalog.ColorIndex.LunarItemDark);
                var meteor = PickupCatalog.GetPickupDef(PickupCatalog.FindPickupIndex(RoR2Content.Equipment.Meteor.equipmentIndex));
                // Borrows the droplet prefab from the base game's Meteor equipment, a lunar one,
                // and keeps the original droplet if Meteor has none.
                if (meteor != null && meteor.dropletDisplayPrefab) pickup.dropletDisplayPrefab = meteor.dropletDisplayPrefab;
                Plugin.Log.LogInfo("His Resentment now uses the lunar look.");
            }
            catch (Exception e) { Plugin.Log.LogError(e); }
        }

        // Shows the lunar particle effect instead of the equipment one whenever this pickup is displayed.
        static void DisplayPostfix(PickupDisplay __instance)
        {
            try
            {
                if (!Enabled.Value || target == PickupIndex.none || !__instance) return;
                // pickupState is not public, so Traverse reads its pickupIndex by field name.
                var state = Traverse.Create(__instance).Field("pickupState").Field("pickupIndex").GetValue<PickupIndex>();
                if (state != target) return;
                // Each effect object is checked first because a display may lack either one.
                if (__instance.equipmentParticleEffect) __instance.equipmentParticleEffect.SetActive(false);
                if (__instance.lunarParticleEffect) __instance.lunarParticleEffect.SetActive(true);
            }
            catch (Exception e) { Plugin.Log.LogError(e); }
        }
    }

    // Stops chosen enemies spawning and hides them from the logbook. Everyone keeps the config, but the lobby host decides the spawns.
    static class DisabledEnemies
    {
        internal static BepInEx.Configuration.ConfigEntry<string> List;
        /// <summary>
        /// Filled once by Names and compared case-insensitively, so assassinbody and AssassinBody
        /// refer to the same body.
        /// </summary>
        static HashSet<string> names;
        /// <summary>
        /// Name tokens of the listed bodies, used for logbook entries that carry no CharacterBody.
        /// </summary>
        static HashSet<string> tokens;

        static HashSet<string> Names()
        {
            if (names != null) return names;
            names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string raw in (List.Value ?? "").Split(','))
            {
                string s = raw.Trim();
                // Blank pieces from doubled or trailing commas are dropped and repeats collapse,
                // so "A, ,B,A" gives the set A and B.
                if (s.Length > 0) names.Add(s);
            }
            return names;
        }

        static HashSet<string> Tokens()
        {
            if (tokens != null) return tokens;
            tokens = new HashSet<string>();
            foreach (string name in Names())
            {
                // A name that matches no body prefab adds no token, so it can't hide any logbook
                // entry by token.
                var prefab = BodyCatalog.FindBodyPrefab(name);
                var body = prefab ? prefab.GetComponent<CharacterBody>() : null;
                if (body && !string.IsNullOrEmpty(body.baseNameToken)) tokens.Add(body.baseNameToken);
            }
            return tokens;
        }

        // Marks director cards for listed enemies as unavailable.
        static void CardPostfix(DirectorCard __instance, ref bool __result)
        {
            try
            {
                // Only cards that are still available are checked, so a card already rejected by
                // another rule stays rejected.
                if (!__result || Names().Count == 0) return;
                var spawn = __instance.spawnCard as CharacterSpawnCard;
                if (!spawn || !spawn.prefab) return;
                var master = spawn.prefab.GetComponent<CharacterMaster>();
                // Matches on the name of the master's body prefab, the same kind of name the
                // setting lists.
                if (master && master.bodyPrefab && Names().Contains(master.bodyPrefab.name)) __result = false;
            }
            catch (Exception e) { Plugin.Log.LogError(e); }
        }

        // Drops listed enemies' pages from the logbook, matched by body name or, failing that, by name token.
        static void LogbookPostfix(ref RoR2.UI.LogBook.Entry[] __result)
        {
            try
            {
                if (__result == null || Names().Count == 0) return;
                var kept = new List<RoR2.UI.LogBook.Entry>(__result.Length);
                foreach (var entry in __result)
                {
                    if (entry == null) continue;
                    var body = entry.extraData as CharacterBody;
                    // Entries with a CharacterBody are matched on its name, and only entries
                    // without one fall back to the token set; a null token becomes empty, which is
                    // never in the set.
                    bool hide = body ? Names().Contains(body.name) : Tokens().Contains(entry.nameToken ?? "");
                    if (!hide) kept.Add(entry);
                }
                // Replaces the caller's array, leaving out the hidden entries and any null
                // entries.
                __result = kept.ToArray();
            }
            catch (Exception e) { Plugin.Log.LogError(e); }
        }
    }

    // Scales enemy models by the sizes given in the config.
    static class ModelSizes
    {
        internal static BepInEx.Configuration.ConfigEntry<string> List;
        /// <summary>
        /// Body name to scale factor, compared case-insensitively and built once by Sizes.
        /// </summary>
        static Dictionary<string, float> sizes;

        static Dictionary<string, float> Sizes()
        {
            if (sizes != null) return sizes;
            sizes = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            foreach (string raw in (List.Value ?? "").Split(','))
            {
                var kv = raw.Split('=');
                float v;
                // Keeps only pieces with exactly one = and a positive number parsed in invariant
                // culture. "DemineurBody(Clone)=3" is stored as DemineurBody with 3, "X=3,5" is
                // read as X=3 because commas split first, and a repeated name keeps its last
                // value.
                if (kv.Length == 2 && float.TryParse(kv[1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v) && v > 0f)
                    sizes[kv[0].Trim().Replace("(Clone)", "")] = v;
            }
            return sizes;
        }

        internal static void OnBodyStart(CharacterBody body)
        {
            try
            {
                if (!body || Sizes().Count == 0) return;
                float s;
                // Instance names carry (Clone), so it is stripped before the lookup to match the
                // stored keys; a factor of exactly 1 is skipped because it would change nothing.
                if (!Sizes().TryGetValue(body.name.Replace("(Clone)", "").Trim(), out s) || s == 1f) return;
                var model = body.modelLocator ? body.modelLocator.modelTransform : null;
                if (!model) return;
                // Multiplies the current scale, so a model at 1.2 with a factor of 3 ends at 3.6
                // on every axis.
                model.localScale *= s;
            }
            catch (Exception e) { Plugin.Log.LogError(e); }
        }
    }
}
