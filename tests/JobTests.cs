// The stand-ins are static, so all tests stay in this class: xunit runs them one at a time.
using Il2CppSLZ.Marrow.Pool;
using JumpSpawner.Example;
using UnityEngine;
using Xunit;

namespace JumpSpawner.Tests
{
    public class JobTests
    {
        private const string Menu = "menu Jump Spawner > ";
        private const string Filter = Menu + "Filter > ";
        /// <summary>
        /// Tests that expect spawns from the Acme crates turn this on before jumping.
        /// </summary>
        private const string Modded = Filter + "Include Modded Items = true";
        private const string Gun = "crate spawnable;Acme;A;Pistol;gun";
        /// <summary>
        /// xunit makes a new instance for each test, so each test gets a fresh writer and a new
        /// Host whose menu printout starts the log.
        /// </summary>
        private readonly StringWriter _out = new StringWriter();
        private readonly Host _host;

        public JobTests()
        {
            Console.SetOut(_out);
            _host = new Host();
        }

        /// <summary>
        /// Strips the prefix from the mod's log lines, so assertions can match text like "found 1
        /// spawnables".
        /// </summary>
        private string Log => _out.ToString().Replace("[Jump Spawner] JumpSpawner ", "");

        // Runs the commands and gives the barcodes that they spawned.
        private List<string> Spawned(params string[] commands)
        {
            // Spawns is static and may already hold earlier spawns, so only the ones added after
            // this count are returned.
            int before = AssetSpawner.Spawns.Count;
            foreach (string command in commands)
                _host.Run(command);
            return AssetSpawner.Spawns.Skip(before).Select(s => s.Barcode).ToList();
        }

        [Fact]
        public void LoadBuildsTheMenu()
        {
            // Only the constructor has run, so the log is the menu alone; bools print as
            // True/False, and the raw string's blank line is its final newline.
            Assert.Equal("""
                Jump Spawner > Enabled = True
                Jump Spawner > Items Per Jump = 1
                Jump Spawner > Spawn Distance = 1.5
                Jump Spawner > Filter > Guns = True
                Jump Spawner > Filter > NPCs = True
                Jump Spawner > Filter > Props / Other = True
                Jump Spawner > Filter > Include Modded Items = False
                Jump Spawner > Rebuild Item List

                """, Log);
        }

        [Fact]
        public void OnlyARealJumpSpawns()
        {
            Assert.Empty(Spawned(Gun, Modded, Menu + "Enabled = false", "jump"));
            // Standing only 18 frames before take-off spawns nothing.
            Assert.Empty(Spawned(Menu + "Enabled = true", "jump 0.2"));
            Assert.Single(Spawned("jump"));
            // With 40 frames of standing, nothing spawns either.
            Assert.Empty(Spawned("jump 0.45"));
            _host.Stand(1f);
            _host.Frame(false, 1.6f);
            // A second of standing and one airborne frame add nothing, so the total is still the
            // one spawn from the plain jump.
            Assert.Single(AssetSpawner.Spawns);
        }

        [Fact]
        public void JumpSpawnsARowLevelAheadFacingThePlayer()
        {
            Spawned(Gun, Modded, Menu + "Items Per Jump = 3", Menu + "Spawn Distance = 2", "look 0 -1 1", "jump");
            Assert.Equal(3, AssetSpawner.Spawns.Count);
            for (int i = 0; i < 3; i++)
            {
                Spawn s = AssetSpawner.Spawns[i];
                // Row of three 0.5 m apart across x (−0.5, 0, 0.5), 2 m ahead at head height even
                // though the head looks down, each facing back along −z.
                Assert.Equal(i * 0.5f - 0.5f, s.Position.x, 3);
                Assert.Equal(1.6f, s.Position.y, 0.05f);
                Assert.Equal(2f, s.Position.z, 3);
                Assert.Equal(-1f, s.Rotation.forward.z, 3);
                Assert.Equal(Vector3.one, s.Scale);
            }
        }

        [Fact]
        public void ScanSortsSpawnablesOnAJumpAndAgainOnRebuild()
        {
            Assert.Empty(Spawned("crate spawnable;Acme;A;Pistol;Gun,,FireArm", "crate level;Acme;L;Yard;gun",
                "crate spawnable;Acme;S;Spawn Gun Mk2;gun", Modded, Filter + "Guns = false", "jump"));
            // Only one of the three crates is counted; tags are lower-cased and the empty tag is
            // not listed.
            Assert.Contains("found 1 spawnables\ntag 'gun': 1\ntag 'firearm': 1\n", Log);
            // B arrives after the scan, so this jump does not see it.
            Assert.Empty(Spawned("crate spawnable;Acme;B;Box;", "jump"));
            Assert.Equal(new[] { "B" }, Spawned(Menu + "Rebuild Item List", "jump"));
            Assert.Contains("found 2 spawnables", Log);
        }

        [Fact]
        public void FilterTogglesDecideWhatSpawns()
        {
            // Every crate here is modded; B has no pallet at all.
            Assert.Empty(Spawned("crate spawnable;;B;Both;NPC,Gun", "crate spawnable;Acme;N;Guard;npc",
                "crate spawnable;Acme;O;Box;", "jump"));
            // Only Guns is on, so B, tagged NPC and Gun, fills all five slots.
            Assert.Equal(Enumerable.Repeat("B", 5), Spawned(Modded, Menu + "Items Per Jump = 5",
                Filter + "NPCs = false", Filter + "Props / Other = false", "jump"));
            // With Guns off and NPCs on, only N spawns, even though B also has an NPC tag.
            Assert.Equal(Enumerable.Repeat("N", 5), Spawned(Filter + "Guns = false", Filter + "NPCs = true", "jump"));
            Assert.Empty(Spawned(Filter + "NPCs = false", "jump"));
        }

        [Fact]
        public void SceneLoadMakesTheNextJumpRescan()
        {
            Assert.Single(Spawned(Gun, Modded, "jump"));
            Assert.Empty(Spawned("crate spawnable;Acme;B;Box;", Filter + "Guns = false", "jump"));
            // After a scene load, the next jump rescans and finds B, which is a prop.
            Assert.Equal(new[] { "B" }, Spawned("scene Yard", "jump"));
        }
    }
}
