/*
 * Sets up one game for every test class in the "game" collection, through xUnit's collection
 * fixture, so the game starts only once and all tests share its state. Dispose deletes the
 * temporary folder and the files in it.
 */
using System;
using System.IO;
using BepInEx;
using Xunit;

namespace Tests
{
    // Writes the config files into a temporary config folder, then starts the game and a run as the
    // example does.
    public sealed class Game : IDisposable
    {
        public static string ContentDisabler => Path.Combine(Paths.ConfigPath, "com.TPDespair.ContentDisabler.cfg");

        public Game()
        {
            // Each run of the tests starts from a fresh empty config folder.
            Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(Paths.ConfigPath, "evrotor.achievementdisabler.cfg"),
                "[00-General]\nHide achievements for removed skins and skills = true\n[01-Achievements]\nCommandoClearGameMonsoon = true\n"
                + "[03-Elites]\nEmpyrean health multiplier = 0.5\nEmpyrean damage multiplier = 2\n[05-Enemies]\nDisabled enemies = AssassinBody, ,lemurianbody\n"
                + "[06-Sizes]\nModel size overrides = DemineurBody=3, LemurianBody(Clone)=1.5, X=0, Y=abc, Z=2=2, W=-2\n");
            File.WriteAllText(ContentDisabler, "[Item]\nSyringe = true\n[Other]\nHoof = true\n");
            Example.Host.Start();
            // The run start event fires once, after the host has started.
            RoR2.Run.onRunStartGlobal(new RoR2.Run());
        }

        public void Dispose() => Directory.Delete(Paths.ConfigPath, true);
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<Game> { }
}
