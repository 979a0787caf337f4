// Stand-in for the game's assembly (namespaces RoR2 and below): the catalogs, content types, events
// and the methods the plug-in patches, with plain bodies. The host fills the catalogs; nothing of
// the game itself runs here.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    static class Catalog
    {
        internal static T At<T>(T[] array, int index) => index >= 0 && index < array.Length ? array[index] : default;
    }

    public static class RoR2Application
    {
        // Fired by the host once the catalogs are set.
        public static Action onLoad;
    }

    public class Run
    {
        public static Action<Run> onRunStartGlobal;
    }

    public class AchievementDef
    {
        public string identifier, nameToken, unlockableRewardIdentifier;
    }

    public static class AchievementManager
    {
        public static AchievementDef[] allAchievementDefs = new AchievementDef[0];
    }

    public static class Language
    {
        static readonly Dictionary<(string, string), string> strings = new Dictionary<(string, string), string>();

        public static void SetString(string language, string token, string value) => strings[(language, token)] = value;

        public static string GetString(string token, string language) => strings.TryGetValue((language, token), out var s) ? s : token;
    }

    public class UnlockableDef : ScriptableObject
    {
        public string cachedName;
    }

    public class SkinDef : ScriptableObject
    {
        public UnlockableDef unlockableDef;
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins;
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class CharacterBody : MonoBehaviour
    {
        public static event Action<CharacterBody> onBodyStartGlobal;
        public string baseNameToken;
        public ModelLocator modelLocator => GetComponent<ModelLocator>();

        /// <summary>
        /// In this stub Start only raises onBodyStartGlobal; the game's CharacterBody.Start also
        /// sets the body up.
        /// </summary>
        public void Start() => onBodyStartGlobal?.Invoke(this);
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
    }

    public static class BodyCatalog
    {
        public static GameObject[] allBodyPrefabs = new GameObject[0];

        public static GameObject FindBodyPrefab(string name) => allBodyPrefabs.FirstOrDefault(p => p.name == name);
    }

    public enum EliteIndex { }

    public enum ItemIndex { None = -1 }

    public enum EquipmentIndex { None = -1 }

    public class EliteDef : ScriptableObject
    {
        public EquipmentDef eliteEquipmentDef;
        public float healthBoostCoefficient, damageBoostCoefficient;
    }

    public static class EliteCatalog
    {
        static EliteDef[] defs = new EliteDef[0];

        public static int eliteCount => defs.Length;

        public static void SetEliteDefs(EliteDef[] newDefs) => defs = newDefs;

        public static EliteDef GetEliteDef(EliteIndex index) => Catalog.At(defs, (int)index);
    }

    public class ItemDef : ScriptableObject
    {
        public string nameToken;
    }

    public static class ItemCatalog
    {
        static ItemDef[] defs = new ItemDef[0];

        // An item's index is its place in the array.
        public static void SetItemDefs(ItemDef[] newDefs) => defs = newDefs;

        public static ItemDef GetItemDef(ItemIndex index) => Catalog.At(defs, (int)index);
    }

    public class EquipmentDef : ScriptableObject
    {
        public string nameToken;
        public ColorCatalog.ColorIndex colorIndex;
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
    }

    public static class EquipmentCatalog
    {
        static EquipmentDef[] defs = new EquipmentDef[0];

        public static void SetEquipmentDefs(EquipmentDef[] newDefs)
        {
            defs = newDefs;
            for (int i = 0; i < defs.Length; i++) defs[i].equipmentIndex = (EquipmentIndex)i;
        }

        public static EquipmentIndex FindEquipmentIndex(string name) => (EquipmentIndex)Array.FindIndex(defs, d => d.name == name);

        public static EquipmentDef GetEquipmentDef(EquipmentIndex index) => Catalog.At(defs, (int)index);
    }

    public static class RoR2Content
    {
        public static class Equipment
        {
            public static EquipmentDef Meteor;
        }
    }

    public static class ColorCatalog
    {
        public enum ColorIndex { Equipment, LunarItem, LunarItemDark }

        static readonly Color[] colors = { new Color(1f, 0.6f, 0.2f), new Color(0.2f, 0.6f, 1f), new Color(0.1f, 0.3f, 0.6f) };

        public static Color GetColor(ColorIndex index) => colors[(int)index];
    }

    public struct PickupIndex
    {
        public static readonly PickupIndex none = new PickupIndex { value = -1 };
        public int value;

        public static bool operator ==(PickupIndex a, PickupIndex b) => a.value == b.value;
        public static bool operator !=(PickupIndex a, PickupIndex b) => a.value != b.value;
        public override bool Equals(object obj) => obj is PickupIndex other && other == this;
        public override int GetHashCode() => value;
    }

    public class PickupDef
    {
        public Color baseColor, darkColor;
        public GameObject dropletDisplayPrefab;
        public ItemIndex itemIndex = ItemIndex.None;
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
    }

    public static class PickupCatalog
    {
        static PickupDef[] defs = new PickupDef[0];

        // A pickup's index is its place in the array.
        public static void SetEntries(PickupDef[] newDefs) => defs = newDefs;

        public static PickupIndex FindPickupIndex(EquipmentIndex index) =>
            new PickupIndex { value = index == EquipmentIndex.None ? -1 : Array.FindIndex(defs, d => d.equipmentIndex == index) };

        public static PickupDef GetPickupDef(PickupIndex index) => Catalog.At(defs, index.value);
    }

    public class PickupDisplay : MonoBehaviour
    {
        struct PickupState
        {
            public PickupIndex pickupIndex;
        }

        PickupState pickupState;
        public GameObject equipmentParticleEffect = new GameObject("EquipmentEffect"), lunarParticleEffect = new GameObject("LunarEffect");

        public void SetPickup(PickupIndex index)
        {
            pickupState.pickupIndex = index;
            RebuildModel();
        }

        // Shows the equipment effect for an equipment pickup; the lunar effect stays off.
        void RebuildModel()
        {
            var def = PickupCatalog.GetPickupDef(pickupState.pickupIndex);
            equipmentParticleEffect.SetActive(def != null && def.equipmentIndex != EquipmentIndex.None);
            // The lunar effect is never turned on in this stub, whereas the game's pickup display
            // turns it on for lunar pickups.
            lunarParticleEffect.SetActive(false);
        }
    }

    public class SpawnCard : ScriptableObject
    {
        public GameObject prefab;
    }

    public class CharacterSpawnCard : SpawnCard { }

    public class DirectorCore
    {
        public enum MonsterSpawnDistance { Standard, Far }
    }

    public class DirectorCard
    {
        public SpawnCard spawnCard;
        public int selectionWeight, minimumStageCompletions;
        public DirectorCore.MonsterSpawnDistance spawnDistance;
        public bool preventOverhead;

        public SpawnCard GetSpawnCard() => spawnCard;

        /// <summary>
        /// This stub only checks that a spawn card is set. The game's IsAvailable also compares the
        /// run's completed stages with minimumStageCompletions and checks the card's unlockables.
        /// </summary>
        public bool IsAvailable() => spawnCard;
    }

    public class DirectorCardCategorySelection : ScriptableObject
    {
        public struct Category
        {
            public string name;
            public DirectorCard[] cards;
        }

        public Category[] categories;

        public int FindCategoryIndexByName(string name) => Array.FindIndex(categories, c => c.name == name);

        public void AddCard(int index, DirectorCard card) => categories[index].cards = categories[index].cards.Concat(new[] { card }).ToArray();
    }

    public class RecipeIngredient
    {
        public UnityEngine.Object pickup;

        // True when the pickup offered is this ingredient's item or equipment.
        public bool Validate(PickupIndex index)
        {
            var def = PickupCatalog.GetPickupDef(index);
            return def != null && pickup == ((UnityEngine.Object)ItemCatalog.GetItemDef(def.itemIndex) ?? EquipmentCatalog.GetEquipmentDef(def.equipmentIndex));
        }
    }

    public class Recipe
    {
        public RecipeIngredient[] ingredients;
    }

    public class CraftableDef : ScriptableObject
    {
        public UnityEngine.Object pickup;
        public Recipe[] recipes;
    }

    public static class CraftableCatalog
    {
        public static CraftableDef[] craftableDefs = new CraftableDef[0];

        public static void SetCraftableDefs(CraftableDef[] newDefs) => craftableDefs = newDefs;
    }
}

namespace RoR2.ContentManagement
{
    public static class ContentManager
    {
        // The craftable list the game reads later.
        public static CraftableDef[] _craftableDefs = new CraftableDef[0];
    }
}

namespace RoR2.Skills
{
    public class SkillFamily : ScriptableObject
    {
        public struct Variant
        {
            public UnlockableDef unlockableDef;
        }

        public Variant[] variants;
    }

    public static class SkillCatalog
    {
        public static SkillFamily[] allSkillFamilies = new SkillFamily[0];

        public static void SetSkillFamilies(SkillFamily[] families) => allSkillFamilies = families;
    }
}

namespace RoR2.Achievements
{
    public class BaseAchievement
    {
        public AchievementDef achievementDef;
        public bool earned;

        public void Grant() => earned = true;
    }
}

namespace RoR2.UI
{
    public class AchievementListPanelController
    {
        static List<string> sortedAchievementIdentifiers = new List<string>();
        public List<string> shown;

        public static void BuildAchievementListOrder()
        {
            sortedAchievementIdentifiers.Clear();
            sortedAchievementIdentifiers.AddRange(AchievementManager.allAchievementDefs.Select(d => d.identifier));
        }

        // Shows the achievements in the order of the list.
        public void Rebuild() => shown = new List<string>(sortedAchievementIdentifiers);
    }
}

namespace RoR2.UI.LogBook
{
    public class Entry
    {
        public object extraData;
        public string nameToken;
    }

    public static class LogBookController
    {
        public static bool CanSelectAchievementEntry(AchievementDef achievementDef) => true;

        // One entry per body prefab.
        public static Entry[] BuildMonsterEntries() => BodyCatalog.allBodyPrefabs.Select(p => p.GetComponent<CharacterBody>())
            .Select(b => new Entry { extraData = b, nameToken = b.baseNameToken }).ToArray();
    }
}
