// The host's part: makes the game's content, loads the plug-in as BepInEx does and sets the
// catalogs in the game's order. The example and the tests both start from here.
using System.Linq;
using AchievementDisabler;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Builds all of the game state into static fields of the RoR2 classes. Whatever Start sets
    /// stays for the rest of the process, and the example's output and the tests read it from
    /// there.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// The steps follow the game's loading order. Content and unpatched catalogs come first,
        /// then the plug-in component, then the catalogs it patches, then onLoad, so each step sees
        /// only what would exist at that point.
        /// </summary>
        public static void Start()
        {
            // 1. The content, and the catalogs that no patched call sets.
            var achievements = new[]
            {
                Achievement("CompleteThreeStages", "Three Stages", "Characters.Bandit2"),
                Achievement("CommandoClearGameMonsoon", "Commando: Mastery", "Skins.Commando.Alt1"),
                Achievement("HuntressClearGameMonsoon", "Huntress: Mastery", "Skins.Huntress.Alt1"),
                Achievement("MageIceBomb", "Mage: Icy", "Skills.Mage.IceBomb"),
            };
            // The reward strings match the cachedName of the unlockables made below. That name is
            // the only link between an achievement and what it unlocks.
            AchievementManager.allAchievementDefs = achievements;
            // BuildAchievementListOrder copies the identifiers out of allAchievementDefs when it
            // runs, so it must follow the assignment above. Run before the plug-in loads, it holds
            // all four identifiers.
            RoR2.UI.AchievementListPanelController.BuildAchievementListOrder();
            // This skin carries the unlockable that HuntressClearGameMonsoon rewards, but no
            // body's ModelSkinController holds it, unlike Commando's skin below.
            new SkinDef { name = "skinHuntressAlt", unlockableDef = Unlockable("Skins.Huntress.Alt1") };

            // Both Empyrean elites share this one equipment, while EliteFire has its own. The two
            // Empyrean tiers differ only in their boosts: 4 and 2 against 2.5 and 1.5.
            var empyrean = new EquipmentDef { name = "AffixEmpyrean" };
            EliteCatalog.SetEliteDefs(new[]
            {
                new EliteDef { name = "EliteEmpyrean", eliteEquipmentDef = empyrean, healthBoostCoefficient = 4f, damageBoostCoefficient = 2f },
                new EliteDef { name = "EliteEmpyreanHonor", eliteEquipmentDef = empyrean, healthBoostCoefficient = 2.5f, damageBoostCoefficient = 1.5f },
                new EliteDef { name = "EliteFire", eliteEquipmentDef = new EquipmentDef { name = "AffixRed" }, healthBoostCoefficient = 4f, damageBoostCoefficient = 2f },
            });
            // The array order makes Syringe item 0, Hoof 1 and Bear 2. The token is built from the
            // name, so "Hoof" gives "ITEM_HOOF_NAME".
            var items = new[] { "Syringe", "Hoof", "Bear" }.Select(n => new ItemDef { name = n, nameToken = "ITEM_" + n.ToUpperInvariant() + "_NAME" }).ToArray();
            ItemCatalog.SetItemDefs(items);
            var hammer = new EquipmentDef { name = "ER_MithrixHammer", nameToken = "ER_MITHRIXHAMMER_NAME", colorIndex = ColorCatalog.ColorIndex.Equipment };
            RoR2Content.Equipment.Meteor = new EquipmentDef { name = "Meteor", nameToken = "EQUIPMENT_METEOR_NAME", colorIndex = ColorCatalog.ColorIndex.LunarItem };
            // SetEquipmentDefs writes the indices, hammer 0 and Meteor 1. It must run before the
            // pickups below read equipmentIndex, which until then is None.
            EquipmentCatalog.SetEquipmentDefs(new[] { hammer, RoR2Content.Equipment.Meteor });
            // Items come first, so item i is pickup i. The hammer becomes pickup 3 with the
            // EquipmentDroplet, and Meteor becomes pickup 4 with the LunarDroplet; each uses one
            // colour for both base and dark.
            PickupCatalog.SetEntries(items.Select((item, i) => new PickupDef { itemIndex = (ItemIndex)i })
                .Concat(new[] { hammer, RoR2Content.Equipment.Meteor }.Select(e => new PickupDef
                {
                    equipmentIndex = e.equipmentIndex,
                    baseColor = ColorCatalog.GetColor(e.colorIndex),
                    darkColor = ColorCatalog.GetColor(e.colorIndex),
                    dropletDisplayPrefab = new GameObject(e.colorIndex == ColorCatalog.ColorIndex.LunarItem ? "LunarDroplet" : "EquipmentDroplet"),
                })).ToArray());
            ScriptableObject syringe = items[0], hoof = items[1], bear = items[2];
            // Each array after the result is one recipe, so Hoof has two. The catalog receives
            // this same array only after the plug-in has loaded.
            ContentManager._craftableDefs = new[]
            {
                Craftable(syringe, new[] { hoof, bear }),
                Craftable(hoof, new[] { syringe, bear }, new[] { bear, bear }),
                Craftable(bear, new[] { syringe, syringe }),
                Craftable(hammer, new[] { hoof, bear }),
            };

            // FindBodyPrefab matches by name and gives null for any name missing from this list.
            // For that reason the skin line and the spawn cards below must come after this line.
            BodyCatalog.allBodyPrefabs = new[] { "CommandoBody", "AssassinBody", "LemurianBody", "BeetleBody", "DemineurBody", "MinorConstructBody", "MegaConstructBody" }
                .Select(n => Body(n).gameObject).ToArray();
            BodyCatalog.FindBodyPrefab("CommandoBody").GetComponent<ModelLocator>().modelTransform.gameObject.AddComponent<ModelSkinController>().skins =
                new[] { new SkinDef { name = "skinCommandoAlt", unlockableDef = Unlockable("Skins.Commando.Alt1") } };
            // CommandoBody and DemineurBody get no card, so they are body prefabs without a spawn
            // card.
            SpawnCard assassin = Card("cscAssassin", "AssassinBody"), lemurian = Card("cscLemurian", "LemurianBody"), beetle = Card("cscBeetle", "BeetleBody"),
                minorConstruct = Card("cscMinorConstruct", "MinorConstructBody"), gammaConstruct = Card("cscGammaConstruct", "MegaConstructBody");
            Family("dccsConstructFamily", Category("Basic Monsters", new DirectorCard { spawnCard = minorConstruct, selectionWeight = 1 }), Category("Minibosses"));
            // The gamma construct is a miniboss at weight 2. It spawns far away, never overhead,
            // and only after one completed stage.
            Family("dccsGolemplainsMonsters",
                Category("Minibosses", new DirectorCard { spawnCard = gammaConstruct, selectionWeight = 2, spawnDistance = DirectorCore.MonsterSpawnDistance.Far, preventOverhead = true, minimumStageCompletions = 1 }),
                Category("Basic Monsters", new DirectorCard { spawnCard = lemurian, selectionWeight = 3 }, new DirectorCard { spawnCard = beetle, selectionWeight = 3 },
                    new DirectorCard { spawnCard = assassin, selectionWeight = 1 }));

            // Only the second variant is locked, behind the unlockable that MageIceBomb rewards.
            var mage = new SkillFamily
            {
                name = "MageBodySpecialFamily",
                variants = new[] { new SkillFamily.Variant(), new SkillFamily.Variant { unlockableDef = Unlockable("Skills.Mage.IceBomb") } },
            };

            // 2. BepInEx loads the plug-in; its Awake runs.
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            // 3. The catalogs that the plug-in patches.
            SkillCatalog.SetSkillFamilies(new[] { mage });
            CraftableCatalog.SetCraftableDefs(ContentManager._craftableDefs);
            // 4. Another plug-in takes the ice bomb variant out of its family.
            mage.variants = mage.variants.Where(v => !v.unlockableDef).ToArray();
            // 5. The game has loaded.
            RoR2Application.onLoad?.Invoke();
        }

        // A body with its model under a ModelLocator; spawned ones are named "<prefab>(Clone)".
        public static CharacterBody Body(string name)
        {
            var body = new GameObject(name);
            body.AddComponent<ModelLocator>().modelTransform = new GameObject(name + "Model").transform;
            var character = body.AddComponent<CharacterBody>();
            // Removing "(Clone)" gives a spawned copy its prefab's token: "LemurianBody(Clone)"
            // gets "LEMURIANBODY_NAME".
            character.baseNameToken = name.Replace("(Clone)", "").ToUpperInvariant() + "_NAME";
            return character;
        }

        static AchievementDef Achievement(string identifier, string englishName, string reward)
        {
            var def = new AchievementDef { identifier = identifier, nameToken = "ACHIEVEMENT_" + identifier.ToUpperInvariant() + "_NAME", unlockableRewardIdentifier = reward };
            // This lets Language.GetString(token, "en") return the English name, which the config
            // test expects in every achievement's description.
            Language.SetString("en", def.nameToken, englishName);
            return def;
        }

        /// <summary>
        /// Each call makes a new object, so unlockables can be matched only by cachedName.
        /// </summary>
        static UnlockableDef Unlockable(string name) => new UnlockableDef { cachedName = name };

        static CraftableDef Craftable(ScriptableObject result, params ScriptableObject[][] recipes) => new CraftableDef
        {
            name = "cd" + result.name,
            pickup = result,
            recipes = recipes.Select(r => new Recipe { ingredients = r.Select(p => new RecipeIngredient { pickup = p }).ToArray() }).ToArray(),
        };

        static SpawnCard Card(string name, string body)
        {
            var master = new GameObject(body.Replace("Body", "Master"));
            // An unknown body name leaves bodyPrefab null.
            master.AddComponent<CharacterMaster>().bodyPrefab = BodyCatalog.FindBodyPrefab(body);
            return new CharacterSpawnCard { name = name, prefab = master };
        }

        static DirectorCardCategorySelection.Category Category(string name, params DirectorCard[] cards) =>
            new DirectorCardCategorySelection.Category { name = name, cards = cards };

        /// <summary>
        /// The selection is neither returned nor kept; Program finds it again by searching all live
        /// objects of its type.
        /// </summary>
        static void Family(string name, params DirectorCardCategorySelection.Category[] categories) =>
            new DirectorCardCategorySelection { name = name, categories = categories };
    }
}
