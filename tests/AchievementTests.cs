/*
 * Checks that the plug-in's per-achievement settings, read from its config file, reach the
 * achievement list, logbook selection, granting and the hiding of rewards. Every test works on
 * static state: the plug-in's settings and the game catalogs. Tests that change a setting or a
 * catalog put it back in a finally block, so the next test sees the defaults again.
 */
using System.IO;
using System.Linq;
using AchievementDisabler;
using BepInEx;
using HarmonyLib;
using RoR2;
using RoR2.Achievements;
using RoR2.UI;
using RoR2.UI.LogBook;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit runs tests that share a collection one at a time, which these need because they change
    /// the same static settings.
    /// </summary>
    [Collection("game")]
    public class AchievementTests
    {
        static string[] List()
        {
            var list = new AchievementListPanelController();
            list.Rebuild();
            return list.shown.ToArray();
        }

        static AchievementDef Def(string id) => AchievementManager.allAchievementDefs.First(d => d.identifier == id);

        static bool Earned(AchievementDef def)
        {
            var achievement = new BaseAchievement { achievementDef = def };
            achievement.Grant();
            return achievement.earned;
        }

        [Fact]
        public void LoadWritesEverySettingAndKeepsTheFileValues()
        {
            // The plug-in's config file is named after its GUID in the BepInEx config folder.
            string cfg = File.ReadAllText(Path.Combine(Paths.ConfigPath, "evrotor.achievementdisabler.cfg"));
            foreach (string section in new[] { "00-General", "01-Achievements", "02-Recipes", "03-Elites", "04-Visuals", "05-Enemies", "06-Sizes" })
                Assert.Contains("[" + section + "]\n", cfg);
            foreach (var def in AchievementManager.allAchievementDefs)
                Assert.Contains("## Disable achievement: " + Language.GetString(def.nameToken, "en") + "\n" + def.identifier + " = ", cfg);
            Assert.Contains("CommandoClearGameMonsoon = True", cfg);
            Assert.True(Plugin.PerAchievement["CommandoClearGameMonsoon"].Value);
        }

        [Fact]
        public void DisabledAchievementsAreLeftOutOfTheList() => Assert.Equal(new[] { "CompleteThreeStages" }, List());

        [Fact]
        public void DisabledAchievementsCannotBeSelectedInTheLogbook()
        {
            Assert.True(LogBookController.CanSelectAchievementEntry(Def("CompleteThreeStages")));
            Assert.False(LogBookController.CanSelectAchievementEntry(Def("CommandoClearGameMonsoon")));
        }

        [Fact]
        public void DisabledAchievementsAreEarnedOnlyWhenUnlockingIsAllowed()
        {
            Assert.True(Earned(Def("CompleteThreeStages")));
            Assert.False(Earned(Def("MageIceBomb")));
            // BlockUnlock is set back to true in the finally block even when an assertion fails.
            Plugin.BlockUnlock.Value = false;
            try
            {
                Assert.True(Earned(Def("MageIceBomb")));
                Assert.DoesNotContain("MageIceBomb", List());
            }
            finally { Plugin.BlockUnlock.Value = true; }
        }

        // Commando's skin is still on its body, so turned back on it shows; the removed skin and
        // skill rewards stay hidden until the hide setting is turned off.
        [Fact]
        public void RemovedSkinAndSkillRewardsAreHiddenWhileTheSettingIsOn()
        {
            // Turning Commando's achievement back on shows it in the list. The Huntress and Mage
            // rewards appear only once HideUnobtainable is off, when all four are listed.
            Plugin.PerAchievement["CommandoClearGameMonsoon"].Value = false;
            try
            {
                Assert.Equal(new[] { "CompleteThreeStages", "CommandoClearGameMonsoon" }, List());
                Plugin.HideUnobtainable.Value = false;
                Assert.Equal(4, List().Length);
                Assert.True(Earned(Def("MageIceBomb")));
            }
            finally
            {
                Plugin.HideUnobtainable.Value = true;
                Plugin.PerAchievement["CommandoClearGameMonsoon"].Value = true;
            }
        }

        [Fact]
        public void NullAndIdentifierLessAchievementsAreSkipped()
        {
            var defs = AchievementManager.allAchievementDefs;
            // Adds a null def, one with an empty identifier, and one whose reward "Skins.Gone"
            // matches no unlockable.
            AchievementManager.allAchievementDefs = defs.Concat(new[] { null, new AchievementDef { identifier = "" }, new AchievementDef { unlockableRewardIdentifier = "Skins.Gone" } }).ToArray();
            try
            {
                // AccessTools.Method finds Build by name even though it is not public.
                // Invoke(null, null) calls it as a static method with no arguments.
                AccessTools.Method(typeof(Plugin), "Build").Invoke(null, null);
                Plugin.Recompute();
                Assert.False(Plugin.PerAchievement.ContainsKey(""));
                Assert.False(Plugin.IsHidden(null));
                Assert.True(LogBookController.CanSelectAchievementEntry(null));
                Assert.True(Earned(null));
            }
            finally
            {
                AchievementManager.allAchievementDefs = defs;
                Plugin.Recompute();
            }
        }
    }
}
