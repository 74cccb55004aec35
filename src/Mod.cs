/*
 * Each frame, the code watches the player's grounded state and head height, and when it detects a
 * jump it spawns randomly chosen spawnable crates in a row in front of the head. BuildPool scans
 * the asset warehouse into Entry records marked as gun, NPC or modded. RebuildCandidates filters
 * those records into a barcode list using the menu toggles. That list is cached until _dirty is
 * set. Menu callbacks and scene loads only set _dirty or clear the lists, so the expensive scans
 * run lazily on the next jump.
 */
using System;
using System.Collections.Generic;
using BoneLib;
using BoneLib.BoneMenu;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.Data;
using Il2CppSLZ.Marrow.Pool;
using Il2CppSLZ.Marrow.Warehouse;
using MelonLoader;
using UnityEngine;

[assembly: MelonInfo(typeof(JumpSpawner.Mod), "Jump Spawner", "1.0.0", null)]

namespace JumpSpawner
{
    public class Mod : MelonMod
    {
        /// <summary>
        /// Every spawnable crate from the last scan, unfiltered; candidates are derived from it.
        /// </summary>
        private readonly List<Entry> _entries = new List<Entry>();
        private readonly List<string> _candidates = new List<string>();
        /// <summary>
        /// True whenever the filter toggles or the entries have changed since the candidate list
        /// was built.
        /// </summary>
        private bool _dirty = true;
        private readonly System.Random _rng = new System.Random();

        private bool _wasGrounded = true;
        /// <summary>
        /// Starts well in the past, so a jump in the first frames is not treated as just after a
        /// landing.
        /// </summary>
        private float _lastLandTime = -10f;
        private float _nextAllowed;
        private const float Cooldown = 1f;
        private const float MinRiseSpeed = 0.75f;
        private const float LandingBlockTime = 0.4f;
        private float _lastHeadY;
        private bool _hasLastHeadY;

        private bool _enabled = true;
        private int _itemsPerJump = 1;
        private float _spawnDistance = 1.5f;
        private bool _spawnGuns = true;
        private bool _spawnNpcs = true;
        private bool _spawnOther = true;
        private bool _includeModded;

        public override void OnInitializeMelon() => BuildMenu();

        private void BuildMenu()
        {
            Page root = Page.Root.CreatePage("Jump Spawner", Color.cyan);
            root.CreateBool("Enabled", Color.green, _enabled, v => _enabled = v);
            // Step 1, starting at the current value, with a range of 1 to 10.
            root.CreateInt("Items Per Jump", Color.white, 1, _itemsPerJump, 1, 10, v => _itemsPerJump = v);
            root.CreateFloat("Spawn Distance", Color.white, 0.25f, _spawnDistance, 0.5f, 5f, v => _spawnDistance = v);

            Page filter = root.CreatePage("Filter", Color.yellow);
            filter.CreateBool("Guns", Color.white, _spawnGuns, v => { _spawnGuns = v; _dirty = true; });
            filter.CreateBool("NPCs", Color.white, _spawnNpcs, v => { _spawnNpcs = v; _dirty = true; });
            filter.CreateBool("Props / Other", Color.white, _spawnOther, v => { _spawnOther = v; _dirty = true; });
            filter.CreateBool("Include Modded Items", Color.magenta, _includeModded, v => { _includeModded = v; _dirty = true; });

            // Rescans the warehouse on demand and marks the candidates for rebuilding.
            root.CreateFunction("Rebuild Item List", Color.yellow, () => BuildPool());
        }

        public override void OnSceneWasInitialized(int buildIndex, string sceneName)
        {
            // Both lists are emptied so the next jump rescans the warehouse for the new scene.
            _entries.Clear();
            _candidates.Clear();
            _dirty = true;
        }

        private void BuildPool()
        {
            _entries.Clear();
            var allTags = new Dictionary<string, int>();
            foreach (var obj in AssetWarehouse.Instance.GetCrates())
            {
                var sc = obj.TryCast<SpawnableCrate>();
                if (sc == null) continue;
                // A crate whose pallet or barcode is null compares an empty string, so it counts
                // as modded.
                bool modded = !(sc.Pallet?.Barcode?.ID ?? "").StartsWith("SLZ.BONELAB");
                if ((sc.Title ?? "").Contains("Spawn Gun")) continue;

                bool gun = false, npc = false;
                var tags = sc.Tags;
                if (tags != null)
                {
                    foreach (var tagObj in tags)
                    {
                        // Tags that are not strings, or are empty, are skipped.
                        var t = tagObj as string;
                        if (string.IsNullOrEmpty(t)) continue;
                        var tl = t.ToLowerInvariant();
                        // Counts each lowercased tag across all crates, for the log below.
                        allTags[tl] = allTags.TryGetValue(tl, out int c) ? c + 1 : 1;
                        // Within one tag, "npc" wins over "gun", but a crate can still collect
                        // both flags from different tags.
                        if (tl.Contains("npc")) npc = true;
                        else if (tl.Contains("gun") || tl.Contains("firearm")) gun = true;
                    }
                }
                _entries.Add(new Entry { Barcode = sc.Barcode.ID, IsGun = gun, IsNpc = npc, IsModded = modded });
            }
            // Marked dirty so the candidates are rebuilt from the fresh entries.
            _dirty = true;
            LoggerInstance.Msg($"JumpSpawner found {_entries.Count} spawnables");
            foreach (var kv in allTags)
                LoggerInstance.Msg($"JumpSpawner tag '{kv.Key}': {kv.Value}");
        }

        private void RebuildCandidates()
        {
            _candidates.Clear();
            foreach (var e in _entries)
            {
                if (e.IsModded && !_includeModded) continue;
                // Gun is checked first, so a crate flagged as both gun and NPC follows the Guns
                // toggle.
                bool allowed = e.IsGun ? _spawnGuns : (e.IsNpc ? _spawnNpcs : _spawnOther);
                if (allowed) _candidates.Add(e.Barcode);
            }
            _dirty = false;
        }

        public override void OnUpdate()
        {
            var pr = Player.PhysicsRig;
            if (pr == null || pr.physG == null) return;
            Transform head = Player.Head;
            if (head == null) return;

            // Estimate upward head velocity from frame-to-frame position delta.
            float vy = 0f;
            float dt = Time.deltaTime;
            if (_hasLastHeadY && dt > 0f)
                vy = (head.position.y - _lastHeadY) / dt;
            _lastHeadY = head.position.y;
            _hasLastHeadY = true;

            bool grounded = pr.physG.isGrounded;
            // Records the frame of touchdown, which LandingBlockTime measures from.
            if (!_wasGrounded && grounded) _lastLandTime = Time.time;

            // Trigger when the body physically leaves the ground (real jump, not a
            // slope or step-up), with upward head motion as confirmation it's a
            // genuine jump rather than a stumble or fall off geometry.
            bool leftGround = _wasGrounded && !grounded;
            bool rising = vy > MinRiseSpeed;
            bool notRightAfterLanding = (Time.time - _lastLandTime) > LandingBlockTime;

            if (_enabled && leftGround && rising && notRightAfterLanding && Time.time >= _nextAllowed)
            {
                // The cooldown is set before spawning, so at most one trigger fires per second.
                _nextAllowed = Time.time + Cooldown;
                SpawnItems();
            }
            // Updated last so that leftGround on the next frame compares against this frame's
            // state.
            _wasGrounded = grounded;
        }

        private void SpawnItems()
        {
            // An empty pool means no scan has run yet, or a scene reset cleared it.
            if (_entries.Count == 0) BuildPool();
            if (_dirty) RebuildCandidates();
            if (_candidates.Count == 0) return;

            Transform head = Player.Head;
            // Pitch is flattened out, so items appear at head height straight ahead whatever the
            // player looks at.
            Vector3 look = Vector3.ProjectOnPlane(head.forward, Vector3.up).normalized;
            Vector3 right = Vector3.Cross(Vector3.up, look).normalized;
            Vector3 origin = head.position + look * _spawnDistance;

            for (int i = 0; i < _itemsPerJump; i++)
            {
                // Centres the row on origin with 0.5 spacing; 3 items give offsets of -0.5, 0 and
                // 0.5, and 2 give -0.25 and 0.25.
                float offset = (i - (_itemsPerJump - 1) / 2f) * 0.5f;
                SpawnOne(origin + right * offset, Quaternion.LookRotation(-look));
            }
        }

        private void SpawnOne(Vector3 position, Quaternion rotation)
        {
            // Each item is drawn independently and uniformly, so one jump can repeat the same
            // barcode.
            string barcode = _candidates[_rng.Next(_candidates.Count)];
            var spawnable = new Spawnable
            {
                crateRef = new SpawnableCrateReference(barcode),
                policyData = null
            };
            // The spawnable is registered before it is spawned, at unit scale.
            AssetSpawner.Register(spawnable);
            AssetSpawner.Spawn(spawnable, position, rotation, new Il2CppSystem.Nullable<Vector3>(Vector3.one));
        }

        /// <summary>
        /// One scanned crate: its barcode plus the category flags that RebuildCandidates filters
        /// on.
        /// </summary>
        private class Entry
        {
            public string Barcode;
            public bool IsGun;
            public bool IsNpc;
            public bool IsModded;
        }
    }
}
