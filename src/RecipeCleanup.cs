/*
 * Filters crafting recipes against a list of switched-off items and equipment read from another
 * mod's config file. Prefix runs on the craftable list before the catalog stores it. It drops
 * craftables whose result is disabled and recipes that use any disabled ingredient.
 * IngredientPostfix covers ingredient checks made later, rejecting disabled pickups and caching
 * the result per pickup index. Both rely on IsDisabled, which matches an item or equipment asset
 * by name or name token against the set that Disabled parses once and keeps.
 */
using RoR2;
using System;
using System.Collections.Generic;
using HarmonyLib;

namespace AchievementDisabler
{
    // Removes recipes whose result or inputs come from content that Content Disabler turned off. Done just before the craftable list is used, so the logbook and the Wandering CHEF both agree.
    static class RecipeCleanup
    {
        internal static BepInEx.Configuration.ConfigEntry<bool> Enabled;
        static HashSet<string> disabled;
        /// <summary>
        /// Pickup index value to its disabled result; both outcomes are cached, so each pickup is
        /// resolved only once.
        /// </summary>
        static readonly Dictionary<int, bool> pickupCache = new Dictionary<int, bool>();

        // What Content Disabler has switched off, read from its config file.
        static HashSet<string> Disabled()
        {
            if (disabled != null) return disabled;
            disabled = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                string file = System.IO.Path.Combine(BepInEx.Paths.ConfigPath, "com.TPDespair.ContentDisabler.cfg");
                // With no file the set stays empty, and because it is cached, nothing is treated
                // as disabled for the rest of the session.
                if (!System.IO.File.Exists(file)) return disabled;
                string current = "";
                foreach (string raw in System.IO.File.ReadAllLines(file))
                {
                    string line = raw.Trim();
                    if (line.Length == 0 || line[0] == '#') continue;
                    // Tracks the current section, and only entries under [Item] and [Equipment]
                    // are read.
                    if (line[0] == '[') { current = line.Trim('[', ']'); continue; }
                    if (current != "Item" && current != "Equipment") continue;
                    // Splits at the last =, so "Hoof = true" gives the key Hoof with the value
                    // true; lines with nothing before the = are skipped.
                    int eq = line.LastIndexOf('=');
                    if (eq <= 0) continue;
                    if (line.Substring(eq + 1).Trim().Equals("true", StringComparison.OrdinalIgnoreCase)) disabled.Add(line.Substring(0, eq).Trim());
                }
            }
            catch (Exception e) { Plugin.Log.LogError(e); }
            return disabled;
        }

        static bool IsDisabled(UnityEngine.Object pickup)
        {
            if (!pickup) return false;
            var set = Disabled();
            if (set.Count == 0) return false;
            string token = null;
            if (pickup is ItemDef itemDef) token = itemDef.nameToken;
            else if (pickup is EquipmentDef equipmentDef) token = equipmentDef.nameToken;
            else return false;
            // Matches either the asset name or its name token, ignoring case, because the set was
            // built with that comparer.
            return set.Contains(pickup.name) || (!string.IsNullOrEmpty(token) && set.Contains(token));
        }

        // Rejects a disabled item or equipment as a recipe ingredient.
        static void IngredientPostfix(PickupIndex __0, ref bool __result)
        {
            try
            {
                // An ingredient that is already rejected stays rejected, and with the setting off
                // the vanilla result is left alone.
                if (!__result || !Enabled.Value) return;
                bool hit;
                if (!pickupCache.TryGetValue(__0.value, out hit))
                {
                    var def = PickupCatalog.GetPickupDef(__0);
                    UnityEngine.Object asset = null;
                    if (def != null)
                    {
                        // A pickup that is neither an item nor an equipment leaves asset null, and
                        // IsDisabled treats null as allowed.
                        if (def.itemIndex != ItemIndex.None) asset = ItemCatalog.GetItemDef(def.itemIndex);
                        else if (def.equipmentIndex != EquipmentIndex.None) asset = EquipmentCatalog.GetEquipmentDef(def.equipmentIndex);
                    }
                    hit = IsDisabled(asset);
                    pickupCache[__0.value] = hit;
                }
                if (hit) __result = false;
            }
            catch (Exception e) { Plugin.Log.LogError(e); }
        }

        static void Prefix(ref CraftableDef[] __0)
        {
            try
            {
                if (!Enabled.Value || __0 == null) return;
                var kept = new List<CraftableDef>(__0.Length);
                int removed = 0;
                foreach (var def in __0)
                {
                    // Unity's null check also catches destroyed assets.
                    if (def == null) continue;
                    if (IsDisabled(def.pickup))
                    {
                        // Counts every recipe of the dropped craftable, or 1 when it has no recipe.
                        removed += def.recipes != null && def.recipes.Length > 0 ? def.recipes.Length : 1;
                        Plugin.Log.LogInfo("Removed recipes for disabled " + def.pickup.name);
                        continue;
                    }
                    if (def.recipes != null)
                    {
                        var keptRecipes = new List<Recipe>(def.recipes.Length);
                        foreach (var r in def.recipes)
                        {
                            bool hit = false;
                            if (r != null && r.ingredients != null)
                                foreach (var ing in r.ingredients)
                                    if (ing != null && IsDisabled(ing.pickup)) { hit = true; break; }
                            if (hit) removed++; else keptRecipes.Add(r);
                        }
                        // A craftable whose recipes were all removed is dropped, but one that had
                        // no recipes to begin with is kept. For example, three recipes with one
                        // using a disabled ingredient add 1 to removed and keep the other two.
                        if (keptRecipes.Count == 0 && def.recipes.Length > 0) continue;
                        def.recipes = keptRecipes.ToArray();
                    }
                    kept.Add(def);
                }
                if (removed > 0) Plugin.Log.LogInfo("Removed " + removed + " recipe(s) for content disabled in Content Disabler.");
                __0 = kept.ToArray();
                // Also write the trimmed list back to the content manager.
                var backing = AccessTools.Field(typeof(RoR2.ContentManagement.ContentManager), "_craftableDefs");
                // Written back only when something was removed, so the stored array is left as it
                // was otherwise.
                if (backing != null && removed > 0) backing.SetValue(null, __0);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Recipe cleanup failed: " + e);
            }
        }
    }
}
