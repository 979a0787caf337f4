// Starts the game's part around the plug-in, then shows one line for each thing the game shows.
using System;
using System.Globalization;
using System.Linq;
using RoR2;
using RoR2.Achievements;
using RoR2.ContentManagement;
using RoR2.UI;
using RoR2.UI.LogBook;
using UnityEngine;

// Must run first, since every line below reads the catalogs, settings and events that Start fills.
Example.Host.Start();

var list = new AchievementListPanelController();
list.Rebuild();
Console.WriteLine("Achievement list: " + string.Join(", ", list.shown));
Console.WriteLine("Logbook achievements: " + string.Join(", ", AchievementManager.allAchievementDefs.Where(LogBookController.CanSelectAchievementEntry).Select(d => d.identifier)));
// Each def gets a fresh BaseAchievement that is granted at once. Only those still marked earned
// after Grant are listed.
Console.WriteLine("Granted: " + string.Join(", ", AchievementManager.allAchievementDefs
    .Select(d => new BaseAchievement { achievementDef = d }).Where(a => { a.Grant(); return a.earned; }).Select(a => a.achievementDef.identifier)));

// Prints each craftable as its result and its recipes, for example "Hoof (Syringe+Bear,
// Bear+Bear)".
string Craftables(CraftableDef[] defs) => string.Join(", ", defs.Select(c =>
    c.pickup.name + " (" + string.Join(", ", c.recipes.Select(r => string.Join("+", r.ingredients.Select(i => i.pickup.name)))) + ")"));
Console.WriteLine("Craftables: " + Craftables(CraftableCatalog.craftableDefs));
// Both lists started as one array, so this line prints only when the two have come to differ.
if (Craftables(ContentManager._craftableDefs) != Craftables(CraftableCatalog.craftableDefs))
    Console.WriteLine("Content manager craftables: " + Craftables(ContentManager._craftableDefs));
// GetItemDef gives null past the last item, which ends the loop. The pickup index reuses i because
// items are the first pickups.
for (int i = 0; ItemCatalog.GetItemDef((ItemIndex)i) != null; i++)
{
    var item = ItemCatalog.GetItemDef((ItemIndex)i);
    bool accepted = new RecipeIngredient { pickup = item }.Validate(new PickupIndex { value = i });
    Console.WriteLine("Ingredient " + item.name + ": " + (accepted ? "accepted" : "rejected"));
}

// Invariant culture keeps 2.5 printed as "2.5" even where the locale uses a decimal comma.
string Number(float f) => f.ToString(CultureInfo.InvariantCulture);
for (int i = 0; i < EliteCatalog.eliteCount; i++)
{
    var elite = EliteCatalog.GetEliteDef((EliteIndex)i);
    Console.WriteLine("Elite " + elite.name + ": health " + Number(elite.healthBoostCoefficient) + ", damage " + Number(elite.damageBoostCoefficient));
}
string Rgb(Color c) => "(" + Number(c.r) + ", " + Number(c.g) + ", " + Number(c.b) + ")";
// The hammer's pickup is found through its equipment index, so the chain needs ER_MithrixHammer in
// both catalogs.
var hammer = EquipmentCatalog.GetEquipmentDef(EquipmentCatalog.FindEquipmentIndex("ER_MithrixHammer"));
var hammerPickup = PickupCatalog.GetPickupDef(PickupCatalog.FindPickupIndex(hammer.equipmentIndex));
Console.WriteLine("His Resentment: colour " + hammer.colorIndex + ", base " + Rgb(hammerPickup.baseColor) + ", dark " + Rgb(hammerPickup.darkColor)
    + ", droplet " + hammerPickup.dropletDisplayPrefab.name);
for (int i = 0; EquipmentCatalog.GetEquipmentDef((EquipmentIndex)i) != null; i++)
{
    var display = new GameObject("PickupDisplay").AddComponent<PickupDisplay>();
    display.SetPickup(PickupCatalog.FindPickupIndex((EquipmentIndex)i));
    Console.WriteLine("Display " + EquipmentCatalog.GetEquipmentDef((EquipmentIndex)i).name + ": equipment effect " + (display.equipmentParticleEffect.activeSelf ? "on" : "off")
        + ", lunar effect " + (display.lunarParticleEffect.activeSelf ? "on" : "off"));
}

// Fired before the family is read, so any handler on run start has already acted on it.
Run.onRunStartGlobal?.Invoke(new Run());
Console.WriteLine("Run started");
var family = Resources.FindObjectsOfTypeAll<DirectorCardCategorySelection>().First(f => f.name == "dccsConstructFamily");
Console.WriteLine("Construct family: " + string.Join(", ", family.categories.Select(c =>
    c.name + " [" + string.Join(", ", c.cards.Select(d => d.spawnCard.name + " " + d.selectionWeight)) + "]")));
Console.WriteLine("Spawnable: " + string.Join(", ", Resources.FindObjectsOfTypeAll<CharacterSpawnCard>()
    .Where(c => new DirectorCard { spawnCard = c }.IsAvailable()).Select(c => c.name)));
Console.WriteLine("Logbook monsters: " + string.Join(", ", LogBookController.BuildMonsterEntries().Select(e => ((CharacterBody)e.extraData).name)));
foreach (string name in new[] { "DemineurBody", "LemurianBody", "BeetleBody" })
{
    // The "(Clone)" suffix matches the name of a spawned body, and Start raises onBodyStartGlobal
    // for each one.
    var body = Example.Host.Body(name + "(Clone)");
    body.Start();
    Console.WriteLine("Scale " + body.name + ": " + Number(body.modelLocator.modelTransform.localScale.x));
}
