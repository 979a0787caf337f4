/*
 * Adds each listed spawn card to its family selection asset when the family lacks it, so that
 * family can spawn it too. The card is found among already loaded CharacterSpawnCards, and the
 * family asset is loaded by its Addressables key. Weight, spawn distance, overhead flag, minimum
 * stage count and category name are copied from the first other loaded selection holding the card;
 * otherwise defaults and the entry's fallback category apply. The work runs at most once per
 * process, and any exception is logged.
 */
using System;
using System.Linq;
using BepInEx.Logging;
using HarmonyLib;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;

namespace AchievementDisabler
{
    // Makes sure each listed spawn card is present in its family. A card that is missing
    // is added to the category it occupies elsewhere, or to the fallback category.
    internal static class FamilyCompat
    {
        /// <summary>
        /// Family is an Addressables key, Card is a spawn card's object name, and Fallback is a
        /// category name used when no other selection supplies one.
        /// </summary>
        private struct Entry
        {
            public string Family, Card, Fallback;

            public Entry(string family, string card, string fallback)
            {
                Family = family;
                Card = card;
                Fallback = fallback;
            }
        }

        private static readonly Entry[] entries =
        {
            new Entry("RoR2/DLC1/Common/dccsConstructFamily.asset", "cscGammaConstruct", "Minibosses"),
        };

        private static bool done;

        internal static void Apply()
        {
            // The flag is set before the try, so a call that throws is not retried by later calls.
            if (done)
                return;
            done = true;
            try
            {
                // Only objects already in memory are searched; if the card is not loaded, its
                // entry is skipped.
                CharacterSpawnCard[] cards = Resources.FindObjectsOfTypeAll<CharacterSpawnCard>();
                DirectorCardCategorySelection[] families = Resources.FindObjectsOfTypeAll<DirectorCardCategorySelection>();

                foreach (Entry e in entries)
                {
                    CharacterSpawnCard card = null;
                    foreach (CharacterSpawnCard c in cards)
                        if (c && c.name == e.Card)
                        {
                            card = c;
                            break;
                        }
                    if (!card)
                        continue;

                    // Blocks until the asset is loaded.
                    DirectorCardCategorySelection family = UnityEngine
                        .AddressableAssets.Addressables.LoadAssetAsync<DirectorCardCategorySelection>(e.Family)
                        .WaitForCompletion();
                    if (!family || family.categories == null)
                        continue;

                    // Matching also by name means a same-named copy of the card counts as present,
                    // so no duplicate is added.
                    if (Contains(family, card))
                        continue;

                    // Weight and tier come from wherever else the card is already held
                    string tier = e.Fallback;
                    DirectorCard model = null;
                    // The target family is skipped, so the template always comes from another
                    // selection; the first match wins and stops all three loops.
                    foreach (DirectorCardCategorySelection d in families)
                    {
                        if (!d || d.categories == null || d == family)
                            continue;
                        foreach (DirectorCardCategorySelection.Category cat in d.categories)
                        {
                            if (cat.cards == null)
                                continue;
                            foreach (DirectorCard dc in cat.cards)
                                if (dc != null && dc.GetSpawnCard() == card)
                                {
                                    model = dc;
                                    tier = cat.name;
                                    break;
                                }
                            if (model != null)
                                break;
                        }
                        if (model != null)
                            break;
                    }

                    // For example, if another selection holds the card under "Champions" and the
                    // family has no such category, the fallback name is tried; if neither exists,
                    // the entry is skipped.
                    int idx = family.FindCategoryIndexByName(tier);
                    if (idx < 0)
                        idx = family.FindCategoryIndexByName(e.Fallback);
                    if (idx < 0)
                        continue;

                    // Without a template the card gets weight 1, Standard distance, no overhead
                    // prevention and no minimum stage count.
                    DirectorCard newCard = new DirectorCard
                    {
                        spawnCard = card,
                        selectionWeight = model != null ? model.selectionWeight : 1,
                        spawnDistance = model != null ? model.spawnDistance : DirectorCore.MonsterSpawnDistance.Standard,
                        preventOverhead = model != null && model.preventOverhead,
                        minimumStageCompletions = model != null ? model.minimumStageCompletions : 0,
                    };
                    family.AddCard(idx, newCard);
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop, so later entries are not processed.
                Plugin.Log.LogError(ex);
            }
        }

        /// <summary>
        /// Assumes d.categories is non-null; Apply checks this before calling.
        /// </summary>
        private static bool Contains(DirectorCardCategorySelection d, SpawnCard sc)
        {
            foreach (DirectorCardCategorySelection.Category cat in d.categories)
                if (cat.cards != null)
                    foreach (DirectorCard dc in cat.cards)
                        if (dc != null && (dc.GetSpawnCard() == sc || (dc.GetSpawnCard() && dc.GetSpawnCard().name == sc.name)))
                            return true;
            return false;
        }
    }
}
