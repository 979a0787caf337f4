/*
 * Tests that share one started game check how the mod changes loaded content. They cover recipes
 * and ingredients of content that the Content Disabler file turns off, enemies kept out of
 * spawning and the logbook, model size overrides, where the Gamma Construct card is placed, elite
 * health and damage coefficients, and the lunar look of the hammer equipment. Many tests change
 * global state, such as config values, catalog arrays and private fields reached through
 * AccessTools. They put that state back in finally blocks, because every class in the "game"
 * collection sees the same game.
 */
using System.IO;
using System.Linq;
using AchievementDisabler;
using HarmonyLib;
using RoR2;
using RoR2.ContentManagement;
using RoR2.UI.LogBook;
using UnityEngine;
using Xunit;
using Category = RoR2.DirectorCardCategorySelection.Category;

namespace Tests
{
    [Collection("game")]
    public class RecipeTests
    {
        /// <summary>
        /// Formats a craftable as its pickup name followed by its recipes, each recipe being its
        /// ingredient names joined by "+", so one recipe of two Bear ingredients gives "Hoof
        /// (Bear+Bear)".
        /// </summary>
        static string Describe(CraftableDef c) =>
            c.pickup.name + " (" + string.Join(", ", c.recipes.Select(r => string.Join("+", r.ingredients.Select(i => i.pickup.name)))) + ")";

        // Names of the items and equipment that are refused as an ingredient.
        static string[] Rejected()
        {
            // Only pickup indices 0 to 4 are checked, and Where's index argument pairs each asset
            // back with the pickup it came from.
            var pickups = Enumerable.Range(0, 5).Select(i => new PickupIndex { value = i });
            // The item def is used when there is one, else the equipment def of the same pickup.
            return pickups.Select(p => PickupCatalog.GetPickupDef(p))
                .Select(d => (Object)ItemCatalog.GetItemDef(d.itemIndex) ?? EquipmentCatalog.GetEquipmentDef(d.equipmentIndex))
                .Where((asset, i) => !new RecipeIngredient { pickup = asset }.Validate(pickups.ElementAt(i))).Select(a => a.name).ToArray();
        }

        // Rereads a Content Disabler file with this text (none for null) and gives what it rejects.
        static string[] Rejected(string file)
        {
            // A null text deletes the file, so the next read finds no file at all.
            if (file == null) File.Delete(Game.ContentDisabler);
            else File.WriteAllText(Game.ContentDisabler, file);
            // The private disabled field is set to null and pickupCache is emptied, so answers
            // held from the earlier file are not reused.
            AccessTools.Field(typeof(RecipeCleanup), "disabled").SetValue(null, null);
            ((System.Collections.IDictionary)AccessTools.Field(typeof(RecipeCleanup), "pickupCache").GetValue(null)).Clear();
            return Rejected();
        }

        [Fact]
        public void CraftablesOfDisabledContentLoseTheirRecipes()
        {
            // Only these craftables and recipes are expected to remain after content disabled by
            // the setup file is cleaned out.
            Assert.Equal(new[] { "Hoof (Bear+Bear)", "ER_MithrixHammer (Hoof+Bear)" }, CraftableCatalog.craftableDefs.Select(Describe));
            // Assert.Same needs the catalog array to be the very object ContentManager holds, not
            // a copy of it.
            Assert.Same(CraftableCatalog.craftableDefs, ContentManager._craftableDefs);
        }

        /// <summary>
        /// With the setup file, only Syringe is rejected, because Hoof sits under [Other], not
        /// [Item].
        /// </summary>
        [Fact]
        public void DisabledContentIsRejectedAsAnIngredient() => Assert.Equal(new[] { "Syringe" }, Rejected());

        [Fact]
        public void ContentDisablerFileRules()
        {
            // The array is saved so the finally block can restore it after SetCraftableDefs
            // replaces it.
            var craftables = CraftableCatalog.craftableDefs;
            try
            {
                // The test expects values and keys to match without regard to case, and a name
                // token key such as item_hoof_name to count as well.
                Assert.Equal(new[] { "Hoof", "Meteor" }, Rejected("[Item]\nitem_hoof_name = TRUE\n[Equipment]\nmeteor = true\n"));
                // Nothing is rejected for a key under an unknown section, a line without "=", or a
                // value other than true.
                Assert.Empty(Rejected("[Other]\nHoof = true\n[Item]\nSyringe\nBear = yes\n"));
                Assert.Empty(Rejected(null));
                Assert.Equal(new[] { "Syringe" }, Rejected("[Item]\nSyringe = true\n"));
                // With the switch off, no ingredient is refused, and a craftable of item 0 with no
                // recipes is kept as the same object.
                RecipeCleanup.Enabled.Value = false;
                Assert.Empty(Rejected());
                var syringe = new CraftableDef { pickup = ItemCatalog.GetItemDef(0), recipes = new Recipe[0] };
                CraftableCatalog.SetCraftableDefs(new[] { syringe });
                Assert.Same(syringe, CraftableCatalog.craftableDefs.Single());
            }
            finally
            {
                // The switch, the setup file text and the catalog are put back; the Rejected call
                // also clears the caches for later tests.
                RecipeCleanup.Enabled.Value = true;
                Rejected("[Item]\nSyringe = true\n");
                CraftableCatalog.craftableDefs = craftables;
            }
        }
    }

    [Collection("game")]
    public class EnemyTests
    {
        /// <summary>
        /// First throws when no loaded card has this name, which fails the test.
        /// </summary>
        static CharacterSpawnCard Card(string name) => Resources.FindObjectsOfTypeAll<CharacterSpawnCard>().First(c => c.name == name);

        static DirectorCardCategorySelection Family(string name) => Resources.FindObjectsOfTypeAll<DirectorCardCategorySelection>().First(f => f.name == name);

        static Category Cat(string name, params DirectorCard[] cards) => new Category { name = name, cards = cards };

        /// <summary>
        /// Builds a body, runs its Start, where the size override is expected to land, and reads
        /// the model's x scale.
        /// </summary>
        static float Scale(string body)
        {
            var character = Example.Host.Body(body);
            character.Start();
            return character.modelLocator.modelTransform.localScale.x;
        }

        // Runs the family fix again on a new dccsConstructFamily with these categories, the
        // loaded one set aside.
        static DirectorCardCategorySelection Apply(params Category[] categories)
        {
            // While the fix runs, the loaded family is renamed and its categories are taken away,
            // so it is not the one changed; the finally block gives both back.
            var original = Family("dccsConstructFamily");
            var held = original.categories;
            original.name = "moved";
            original.categories = null;
            var family = new DirectorCardCategorySelection { name = "dccsConstructFamily", categories = categories };
            try
            {
                // Resetting the private done flag lets Apply run once more in the same game.
                AccessTools.Field(typeof(FamilyCompat), "done").SetValue(null, false);
                FamilyCompat.Apply();
            }
            finally
            {
                original.name = "dccsConstructFamily";
                original.categories = held;
                // The built family is renamed afterwards, so later lookups by name meet only the
                // loaded one.
                family.name = "tried";
            }
            return family;
        }

        [Fact]
        public void DisabledEnemiesDoNotSpawnAndHaveNoLogbookPage()
        {
            // The setup lists "AssassinBody, ,lemurianbody", so the blank entry is skipped and
            // case does not matter.
            Assert.False(new DirectorCard { spawnCard = Card("cscAssassin") }.IsAvailable());
            Assert.False(new DirectorCard { spawnCard = Card("cscLemurian") }.IsAvailable());
            Assert.True(new DirectorCard { spawnCard = Card("cscBeetle") }.IsAvailable());
            // The logbook keeps the bodies that are not disabled, in this order.
            Assert.Equal(new[] { "CommandoBody", "BeetleBody", "DemineurBody", "MinorConstructBody", "MegaConstructBody" },
                LogBookController.BuildMonsterEntries().Select(e => ((CharacterBody)e.extraData).name));
        }

        [Fact]
        public void EntriesWithoutABodyAreMatchedByNameToken()
        {
            // The argument array holds one Entry array with a null slot; the expected result drops
            // both the null and the Assassin entry.
            var entries = new object[] { new[] { new Entry { nameToken = "ASSASSINBODY_NAME" }, null, new Entry { nameToken = "BEETLEBODY_NAME" } } };
            AccessTools.Method(typeof(DisabledEnemies), "LogbookPostfix").Invoke(null, entries);
            // The array shrinks from three entries to one, so the postfix must assign it through a
            // by-ref parameter, and reflection writes that back into entries[0].
            Assert.Equal(new[] { "BEETLEBODY_NAME" }, ((Entry[])entries[0]).Select(e => e.nameToken));
        }

        [Fact]
        public void ListedBodiesAreScaledWhenTheyStart()
        {
            // "DemineurBody=3" also matches the "(Clone)" name, the exact
            // "LemurianBody(Clone)=1.5" matches although that enemy is disabled, and an unlisted
            // body stays at 1.
            Assert.Equal(3f, Scale("DemineurBody(Clone)"));
            Assert.Equal(1.5f, Scale("LemurianBody(Clone)"));
            Assert.Equal(1f, Scale("BeetleBody(Clone)"));
        }

        [Fact]
        public void MalformedZeroAndNegativeSizesAreSkipped() => Assert.All(new[] { "X", "Y", "Z", "W" }, body => Assert.Equal(1f, Scale(body)));

        [Fact]
        public void GammaConstructJoinsItsFamilyOnceWhenARunStarts()
        {
            // Firing run start again after the fixture's own run must still leave a single card.
            Run.onRunStartGlobal(new Run());
            var card = Family("dccsConstructFamily").categories[1].cards.Single();
            Assert.Equal((Card("cscGammaConstruct"), 2, DirectorCore.MonsterSpawnDistance.Far, true, 1),
                (card.spawnCard, card.selectionWeight, card.spawnDistance, card.preventOverhead, card.minimumStageCompletions));
        }

        [Fact]
        public void GammaConstructGoesToItsTierElseMinibossesElseNowhere()
        {
            // Renaming this category to Champions sets the tier the test looks for: a matching
            // category gets the card, otherwise Minibosses does, and with neither no card is
            // added.
            var golemplains = Family("dccsGolemplainsMonsters");
            golemplains.categories[0].name = "Champions";
            try
            {
                Assert.Single(Apply(Cat("Champions"), Cat("Minibosses")).categories[0].cards);
                Assert.Single(Apply(Cat("Basic Monsters"), Cat("Minibosses")).categories[1].cards);
                Assert.Empty(Apply(Cat("Basic Monsters")).categories[0].cards);
            }
            finally { golemplains.categories[0].name = "Minibosses"; }
        }

        [Fact]
        public void GammaConstructIsNotAddedWhenNotLoadedOrPresentByName()
        {
            var gamma = Card("cscGammaConstruct");
            // Under another name the loaded card is not found, so nothing is added.
            gamma.name = "unloaded";
            try { Assert.Empty(Apply(Cat("Minibosses")).categories[0].cards); }
            finally { gamma.name = "cscGammaConstruct"; }
            // A category that already holds a card named cscGammaConstruct stays at one card.
            Assert.Single(Apply(Cat("Minibosses", new DirectorCard { spawnCard = new CharacterSpawnCard { name = "cscGammaConstruct" } })).categories[0].cards);
        }
    }

    [Collection("game")]
    public class LookTests
    {
        /// <summary>
        /// Lists every elite as "health/damage" coefficients, in catalog order.
        /// </summary>
        static string[] Elites() => Enumerable.Range(0, EliteCatalog.eliteCount).Select(i => EliteCatalog.GetEliteDef((EliteIndex)i))
            .Select(e => e.healthBoostCoefficient + "/" + e.damageBoostCoefficient).ToArray();

        static void Tune(float health, float damage)
        {
            EliteTuning.Health.Value = health;
            EliteTuning.Damage.Value = damage;
            EliteTuning.Apply();
        }

        static EquipmentDef Hammer => EquipmentCatalog.GetEquipmentDef(EquipmentCatalog.FindEquipmentIndex("ER_MithrixHammer"));

        // Whether the equipment and the lunar effect show on a display of this equipment.
        static (bool, bool) Display(EquipmentDef def)
        {
            var display = new GameObject("PickupDisplay").AddComponent<PickupDisplay>();
            display.SetPickup(PickupCatalog.FindPickupIndex(def.equipmentIndex));
            // Gives the active state of the equipment particle effect and of the lunar particle
            // effect.
            return (display.equipmentParticleEffect.activeSelf, display.lunarParticleEffect.activeSelf);
        }

        [Fact]
        public void EmpyreanTiersAreScaledAtLoad() => Assert.Equal(new[] { "2/4", "1.25/3", "4/2" }, Elites());

        [Fact]
        public void AHealthMultiplierOfOneStillLetsDamageBeTuned()
        {
            try
            {
                Tune(1f, 2f);
                // Damage doubles again (4 to 8, 3 to 6), so the multipliers act on the current
                // coefficients, while health stays the same.
                Assert.Equal(new[] { "2/8", "1.25/6", "4/2" }, Elites());
            }
            finally
            {
                // Tune(1, 0.5) halves damage back from 8 to 4 and 6 to 3. The config then returns
                // to the setup's 0.5 and 2 without being applied again.
                Tune(1f, 0.5f);
                EliteTuning.Health.Value = 0.5f;
                EliteTuning.Damage.Value = 2f;
            }
        }

        [Fact]
        public void HisResentmentTakesTheLunarLook()
        {
            var pickup = PickupCatalog.GetPickupDef(PickupCatalog.FindPickupIndex(Hammer.equipmentIndex));
            Assert.Equal(ColorCatalog.ColorIndex.LunarItem, Hammer.colorIndex);
            Assert.Equal(ColorCatalog.GetColor(ColorCatalog.ColorIndex.LunarItem), pickup.baseColor);
            Assert.Equal(ColorCatalog.GetColor(ColorCatalog.ColorIndex.LunarItemDark), pickup.darkColor);
            Assert.Equal("LunarDroplet", pickup.dropletDisplayPrefab.name);
            // The hammer shows only the lunar effect, while Meteor, a plain equipment, shows only
            // the equipment effect.
            Assert.Equal((false, true), Display(Hammer));
            Assert.Equal((true, false), Display(RoR2Content.Equipment.Meteor));
        }

        [Fact]
        public void LunarLookOffChangesNothing()
        {
            // The colour is set to Equipment first, so any change made by Apply would show.
            Hammer.colorIndex = ColorCatalog.ColorIndex.Equipment;
            LunarLook.Enabled.Value = false;
            try
            {
                LunarLook.Apply();
                Assert.Equal(ColorCatalog.ColorIndex.Equipment, Hammer.colorIndex);
                Assert.Equal((true, false), Display(Hammer));
            }
            finally
            {
                LunarLook.Enabled.Value = true;
                Hammer.colorIndex = ColorCatalog.ColorIndex.LunarItem;
            }
        }
    }
}
