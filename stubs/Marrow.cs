// Stand-in for the game's Marrow assemblies: a warehouse of the crates that the host adds, and a
// spawner that keeps each spawn for the host and tests to read instead of placing it in a world.
using System.Collections.Generic;
using Il2CppSLZ.Marrow.Data;
using Il2CppSLZ.Marrow.Warehouse;
using UnityEngine;

namespace Il2CppSLZ.Marrow
{
    public class PhysicsRig
    {
        public Grounder physG = new Grounder();
    }

    public class Grounder
    {
        public bool isGrounded;
    }
}

namespace Il2CppSLZ.Marrow.Warehouse
{
    public record Barcode(string ID);

    public class Pallet
    {
        public Barcode Barcode;
    }

    public class Crate
    {
        public Barcode Barcode;
        public string Title;
        public Pallet Pallet;
        public List<string> Tags;

        public T TryCast<T>() where T : class => this as T;
    }

    public class SpawnableCrate : Crate
    {
    }

    public record SpawnableCrateReference(string Barcode);

    public class AssetWarehouse
    {
        public static AssetWarehouse Instance;
        public readonly List<Crate> Crates = new List<Crate>();

        public List<Crate> GetCrates() => Crates;
    }
}

namespace Il2CppSLZ.Marrow.Data
{
    public class Spawnable
    {
        public SpawnableCrateReference crateRef;
        public object policyData;
    }
}

namespace Il2CppSLZ.Marrow.Pool
{
    public record Spawn(string Barcode, Vector3 Position, Quaternion Rotation, Vector3 Scale);

    public static class AssetSpawner
    {
        private static readonly HashSet<Spawnable> _registered = new HashSet<Spawnable>();
        public static readonly List<Spawn> Spawns = new List<Spawn>();

        public static void Register(Spawnable spawnable) => _registered.Add(spawnable);

        // Only a registered spawnable spawns.
        public static void Spawn(Spawnable spawnable, Vector3 position, Quaternion rotation, Il2CppSystem.Nullable<Vector3> scale)
        {
            if (_registered.Contains(spawnable))
                Spawns.Add(new Spawn(spawnable.crateRef.Barcode, position, rotation, scale.Value));
        }
    }
}
