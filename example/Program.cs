// The example host does MelonLoader's and the game's part: it loads the mod, prints its menu, then
// plays the commands of README.md from standard input and prints each spawn they made.
using System.Globalization;
using System.Reflection;
using BoneLib;
using BoneLib.BoneMenu;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.Pool;
using Il2CppSLZ.Marrow.Warehouse;
using MelonLoader;
using UnityEngine;

var host = new JumpSpawner.Example.Host();
while (Console.ReadLine() is string line)
    host.Run(line);

namespace JumpSpawner.Example
{
    public class Host
    {
        /// <summary>
        /// Each frame advances the clock by 1/90 s, so standing for one second is 90 grounded
        /// frames.
        /// </summary>
        private const int Fps = 90;
        private const float HeadHeight = 1.6f;
        // In metres and seconds: the head lands about half a second after take-off.
        private const float JumpSpeed = 2.5f;
        /// <summary>
        /// With these values the airborne time is 2 × 2.5 / 9.81 ≈ 0.51 s, about 45 frames, and the
        /// head peaks near 1.6 + 2.5² / (2 × 9.81) ≈ 1.92 m.
        /// </summary>
        private const float Gravity = 9.81f;
        private readonly MelonMod _mod;
        /// <summary>
        /// Incremented before each scene report, so the first scene gets build index 1.
        /// </summary>
        private int _buildIndex;
        /// <summary>
        /// Count of entries in AssetSpawner.Spawns already printed; it starts at zero because the
        /// constructor clears that list.
        /// </summary>
        private int _printed;

        // Each host starts a fresh game.
        public Host()
        {
            // Makes float parsing and printing use '.' on any machine, so values such as "1.5" in
            // menu and look commands parse the same everywhere.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            Page.Root = new Page();
            AssetWarehouse.Instance = new AssetWarehouse();
            AssetSpawner.Spawns.Clear();
            Player.PhysicsRig = new PhysicsRig();
            Player.Head = new Transform { position = new Vector3(0f, HeadHeight, 0f), forward = new Vector3(0f, 0f, 1f) };

            // If the assembly lacks a MelonInfo attribute, info is null and the next line throws.
            var info = Assembly.Load("JumpSpawner").GetCustomAttribute<MelonInfoAttribute>();
            _mod = (MelonMod)Activator.CreateInstance(info.SystemType);
            // The logger's name prefixes every line the mod logs, and it is set before
            // OnInitializeMelon runs.
            _mod.LoggerInstance = new MelonLogger.Instance(info.Name);
            _mod.OnInitializeMelon();
            PrintMenu(Page.Root, "");
        }

        public void Run(string line)
        {
            // Splits into at most the command word and the rest, so "jump 0.45" gives "jump" and
            // "0.45"; an unknown word matches no case and only prints new spawns.
            string[] words = line.Trim().Split(' ', 2);
            string rest = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "crate":
                    // Fields are kind;pallet;barcode;title;tags, and fewer than five throws. Only
                    // the kind "spawnable" makes a SpawnableCrate, an empty pallet field gives no
                    // pallet, and tags split on ',', so "" is one empty tag and "Gun,,FireArm" is
                    // three.
                    string[] f = rest.Split(';');
                    Crate crate = f[0] == "spawnable" ? new SpawnableCrate() : new Crate();
                    crate.Pallet = f[1] == "" ? null : new Pallet { Barcode = new Barcode(f[1]) };
                    crate.Barcode = new Barcode(f[2]);
                    crate.Title = f[3];
                    crate.Tags = f[4].Split(',').ToList();
                    AssetWarehouse.Instance.Crates.Add(crate);
                    break;
                case "menu":
                    string[] choice = rest.Split('=');
                    Element element = Page.Root;
                    // Walks the '>' path from the root; every name but the last must be a page,
                    // and a name that is not found leaves null, which then throws.
                    foreach (string name in choice[0].Split('>'))
                        element = ((Page)element).Children.Find(c => c.Name == name.Trim());
                    // Without "=", Choose gets null, which only a function element accepts;
                    // bool.Parse(null) throws.
                    element.Choose(choice.Length > 1 ? choice[1].Trim() : null);
                    Print(choice[0].Trim(), element);
                    break;
                case "look":
                    // Takes three space-separated numbers as the new forward direction,
                    // unnormalised; "look 0 -1 1" faces down and ahead.
                    float[] v = rest.Split(' ').Select(float.Parse).ToArray();
                    Player.Head.forward = new Vector3(v[0], v[1], v[2]);
                    break;
                case "jump":
                    Stand(rest == "" ? 1f : float.Parse(rest));
                    // The head follows a thrown body's arc until it is back at head height.
                    for (float t = 1f / Fps; t < 2f * JumpSpeed / Gravity; t += 1f / Fps)
                        Frame(false, HeadHeight + t * (JumpSpeed - Gravity / 2f * t));
                    // One grounded frame at head height ends the jump as a landing.
                    Frame(true, HeadHeight);
                    break;
                case "scene":
                    _mod.OnSceneWasInitialized(++_buildIndex, rest);
                    break;
            }
            // Also prints spawns made by direct Stand or Frame calls since the last Run.
            for (; _printed < AssetSpawner.Spawns.Count; _printed++)
            {
                Spawn s = AssetSpawner.Spawns[_printed];
                Console.WriteLine($"spawned {s.Barcode} at {s.Position} facing {s.Rotation.forward}");
            }
        }

        public void Stand(float seconds)
        {
            // Rounds to whole frames: 0.2 s gives 18 frames and 0.45 s gives 40 (40.5 rounds to
            // even); zero or negative seconds gives none.
            for (int i = (int)Math.Round(seconds * Fps); i > 0; i--)
                Frame(true, HeadHeight);
        }

        public void Frame(bool grounded, float headY)
        {
            // Grounding and head height are set before OnUpdate, so the mod sees this frame's
            // state; Time.time is never reset and keeps counting across hosts.
            Time.deltaTime = 1f / Fps;
            Time.time += Time.deltaTime;
            Player.PhysicsRig.physG.isGrounded = grounded;
            Player.Head.position.y = headY;
            _mod.OnUpdate();
        }

        /// <summary>
        /// Depth first, in the order the mod added the elements; a page prints no line of its own
        /// and only prefixes its leaves.
        /// </summary>
        private static void PrintMenu(Page page, string path)
        {
            foreach (Element element in page.Children)
            {
                if (element is Page sub)
                    PrintMenu(sub, path + sub.Name + " > ");
                else
                    Print(path + element.Name, element);
            }
        }

        /// <summary>
        /// Functions have a null Value and print only their path, for example "Jump Spawner &gt;
        /// Rebuild Item List".
        /// </summary>
        private static void Print(string path, Element element) =>
            Console.WriteLine(element.Value == null ? path : $"{path} = {element.Value}");
    }
}
