/*
 * Hides the local player's head and head gear from the first-person camera while they still cast
 * shadows, and keeps the rest of the body visible. Update is the per-frame entry point. It
 * rebuilds the hidden state on first use, after GearChanged marks it dirty, for a new player, or
 * when a copy's source is gone or has a swapped mesh, and then syncs the copies. Head renderers
 * and helmet, hair and beard items become shadow-only. A skinned body mesh that shares head bones
 * is made shadow-only and replaced on screen by a copy renderer that draws a trimmed mesh. Leaving
 * first person or calling Restore puts renderers, animator culling and helmet light rotations
 * back.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BetterCamera.FirstPerson
{
    internal static class FirstPersonBody
    {
        // A vertex counts as head when at least half of its weight is on the head bone or a bone under it.
        private const float HeadWeightCutoff = 0.5f;

        /// <summary>
        /// Pairs a hidden source renderer with its trimmed copy. SourceMesh is the mesh the trim
        /// was built from, which lets CopiesCurrent spot a swap.
        /// </summary>
        private sealed class Copy
        {
            public SkinnedMeshRenderer Source;
            public Mesh SourceMesh;
            public SkinnedMeshRenderer Renderer;
        }

        // Renderers stay enabled so their bones keep updating and equipment keeps shadowing the rest.
        private static readonly Dictionary<Renderer, UnityEngine.Rendering.ShadowCastingMode> ShadowOnly =
            new Dictionary<Renderer, UnityEngine.Rendering.ShadowCastingMode>();

        private static readonly List<Copy> Copies = new List<Copy>();

        /// <summary>
        /// Trim results are cached per source mesh and never cleared, so each mesh is cut at most
        /// once. Null is cached for unreadable meshes, for meshes with no head triangles, and for
        /// all-head meshes.
        /// </summary>
        private static readonly Dictionary<Mesh, Mesh> Trimmed = new Dictionary<Mesh, Mesh>();
        /// <summary>
        /// Holds meshes whose every triangle is head. It is needed because the cached null can't
        /// tell an all-head mesh from one with nothing to cut.
        /// </summary>
        private static readonly HashSet<Mesh> AllHead = new HashSet<Mesh>();
        /// <summary>
        /// These lists are reused so GetComponentsInChildren and GetSharedMaterials don't allocate
        /// a new list on each call.
        /// </summary>
        private static readonly List<Renderer> Renderers = new List<Renderer>();
        private static readonly List<Material> SourceMaterials = new List<Material>();
        private static readonly List<Material> CopyMaterials = new List<Material>();
        private static MaterialPropertyBlock _block;

        private static Player _player;
        private static Animator _animator;
        private static AnimatorCullingMode _animatorCulling;
        /// <summary>
        /// _applied means HideHead has run for _player. _dirty, set by GearChanged, forces a
        /// rebuild on the next Update.
        /// </summary>
        private static bool _applied;

        private static bool _dirty;

        // ----- hiding the head --------------------------------------------------------

        private static void HideHead(Player player)
        {
            // The state is marked applied before the null-head check, so a player without m_head
            // isn't retried every frame.
            _player = player;
            _applied = true;
            _dirty = false;

            var head = player.m_head;
            if (head == null) return;

            // AlwaysAnimate keeps bones moving even when Unity would cull the animator for its
            // renderers. The old mode is saved for RestoreHead.
            KeepAnimating(player);

            var equipment = player.m_visEquipment;
            // Inactive renderers are included, so objects that become active later already carry
            // the right settings.
            player.m_visual.GetComponentsInChildren(true, Renderers);
            foreach (var renderer in Renderers)
            {
                // Head children and head gear are checked first, so a helmet skinned to head bones
                // goes wholly shadow-only instead of being trimmed.
                if (renderer.transform.IsChildOf(head) || WornOnHead(equipment, renderer.transform))
                {
                    MakeShadowOnly(renderer);
                }
                else if (renderer is SkinnedMeshRenderer skinned && SkinnedToHead(skinned, head))
                {
                    // Renderers with nothing to cut, or with an unreadable mesh, get null and
                    // false here and stay fully visible.
                    var trimmed = TrimmedMesh(skinned, head, out var allHead);
                    if (allHead)
                    {
                        MakeShadowOnly(skinned);
                    }
                    else if (trimmed != null)
                    {
                        MakeShadowOnly(skinned);
                        Copies.Add(MakeCopy(player, skinned, trimmed));
                    }
                }
            }
            Renderers.Clear();
        }

        private static void KeepAnimating(Player player)
        {
            _animator = player.m_visual.GetComponent<Animator>();
            if (_animator != null)
            {
                _animatorCulling = _animator.cullingMode;
                _animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            }
        }

        /// <summary>
        /// Only the helmet, hair and beard instances count as worn on the head. Other gear is
        /// trimmed only if it is skinned to head bones.
        /// </summary>
        private static bool WornOnHead(VisEquipment equipment, Transform renderer)
            => equipment != null
               && (IsPartOf(renderer, equipment.m_helmetItemInstance)
                   || IsPartOf(renderer, equipment.m_hairItemInstance)
                   || IsPartOf(renderer, equipment.m_beardItemInstance));

        private static bool IsPartOf(Transform renderer, GameObject item)
            => item != null && renderer.IsChildOf(item.transform);

        private static void MakeShadowOnly(Renderer renderer)
        {
            // Only the first mode seen is saved, so a second call can't record ShadowsOnly as the
            // value to restore.
            if (!ShadowOnly.ContainsKey(renderer)) ShadowOnly[renderer] = renderer.shadowCastingMode;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
        }

        /// <summary>
        /// IsChildOf is also true for the head transform itself, so a mesh bound to the head bone
        /// directly counts.
        /// </summary>
        private static bool SkinnedToHead(SkinnedMeshRenderer renderer, Transform head)
        {
            foreach (var bone in renderer.bones)
            {
                if (bone != null && bone.IsChildOf(head)) return true;
            }
            return false;
        }

        private static void RestoreHead()
        {
            // Renderers and copies already destroyed along with the player are skipped by the null
            // checks.
            foreach (var pair in ShadowOnly)
            {
                if (pair.Key != null) pair.Key.shadowCastingMode = pair.Value;
            }
            ShadowOnly.Clear();

            foreach (var copy in Copies)
            {
                // MakeCopy created a whole GameObject, so that object is destroyed, not just the
                // renderer.
                if (copy.Renderer != null) Object.Destroy(copy.Renderer.gameObject);
            }
            Copies.Clear();

            if (_animator != null) _animator.cullingMode = _animatorCulling;
            _animator = null;
            _applied = false;
            _dirty = false;
            _player = null;
        }

        // ----- mesh trimming ----------------------------------------------------------

        private static Mesh TrimmedMesh(SkinnedMeshRenderer renderer, Transform head, out bool allHead)
        {
            // Trimmed meshes survive RestoreHead, so later rebuilds reuse them.
            var source = renderer.sharedMesh;
            allHead = false;
            if (source == null) return null;

            if (!Trimmed.TryGetValue(source, out var trimmed))
            {
                // Unreadable meshes can't hand their bone weights or triangles to script, so they
                // are cached as null and left untrimmed.
                trimmed = source.isReadable ? CutHead(source, renderer.bones, head) : null;
                Trimmed[source] = trimmed;
            }

            // This is read on every call, not only on a cache miss, so a cached all-head mesh
            // still reports true.
            allHead = AllHead.Contains(source);
            return trimmed;
        }

        /// <summary>
        /// Example: a vertex with 0.3 and 0.2 on two head bones sums to exactly 0.5 and is dropped,
        /// while one with 0.4 on the head and 0.6 elsewhere is kept.
        /// </summary>
        private static Mesh CutHead(Mesh mesh, Transform[] bones, Transform head)
        {
            // This array is indexed like renderer.bones, which is the index space BoneWeight uses.
            var headBone = new bool[bones.Length];
            for (var i = 0; i < bones.Length; i++)
                headBone[i] = bones[i] != null && bones[i].IsChildOf(head);

            var weights = mesh.boneWeights;
            var drop = new bool[weights.Length];
            for (var i = 0; i < weights.Length; i++)
            {
                var w = weights[i];
                var total = HeadWeight(headBone, w.boneIndex0, w.weight0) + HeadWeight(headBone, w.boneIndex1, w.weight1)
                    + HeadWeight(headBone, w.boneIndex2, w.weight2) + HeadWeight(headBone, w.boneIndex3, w.weight3);
                drop[i] = total >= HeadWeightCutoff;
            }

            // The clone keeps every vertex. Only the index lists change, so dropped vertices
            // remain in the mesh unused.
            var result = Object.Instantiate(mesh);
            result.name = mesh.name + " (first person)";

            var cut = 0;
            var kept = 0;
            var triangles = new List<int>();
            for (var s = 0; s < mesh.subMeshCount; s++)
            {
                // Non-triangle submeshes stay as cloned and don't count toward cut or kept.
                if (mesh.GetTopology(s) != MeshTopology.Triangles) continue;

                var tris = mesh.GetTriangles(s);
                triangles.Clear();
                for (var t = 0; t + 2 < tris.Length; t += 3)
                {
                    // A triangle is removed if any one of its vertices is dropped, so the cut edge
                    // lies just outside the head region.
                    if (drop[tris[t]] || drop[tris[t + 1]] || drop[tris[t + 2]]) { cut++; continue; }
                    triangles.Add(tris[t]);
                    triangles.Add(tris[t + 1]);
                    triangles.Add(tris[t + 2]);
                }
                kept += triangles.Count;
                // Passing false skips recalculating bounds, so the clone keeps the source's
                // bounds.
                result.SetTriangles(triangles, s, false);
            }

            // kept counts indices rather than triangles, but only its zero test matters. A mesh
            // that lost every triangle is recorded, so HideHead hides it whole instead of copying
            // it.
            if (cut > 0 && kept == 0)
                AllHead.Add(mesh);

            if (cut == 0 || kept == 0)
            {
                Object.Destroy(result);
                return null;
            }

            Jotunn.Logger.LogInfo($"First person: cut {cut} head triangles from {mesh.name}");
            return result;
        }

        /// <summary>
        /// Negative or out-of-range bone indices add no weight instead of throwing.
        /// </summary>
        private static float HeadWeight(bool[] headBone, int index, float weight)
            => index >= 0 && index < headBone.Length && headBone[index] ? weight : 0f;

        // ----- body copies ------------------------------------------------------------

        private static Copy MakeCopy(Player player, SkinnedMeshRenderer source, Mesh trimmed)
        {
            // The copy shares the source's layer so cameras cull it the same way. Its local pose
            // under the player is overwritten by SyncCopies each frame.
            var copy = new GameObject(source.name + " (first person)") { layer = source.gameObject.layer };
            copy.transform.SetParent(player.transform, false);

            var renderer = copy.AddComponent<SkinnedMeshRenderer>();
            renderer.sharedMesh = trimmed;
            // Sharing the source's bones makes the trimmed mesh deform with the same animated
            // skeleton.
            renderer.bones = source.bones;
            renderer.rootBone = source.rootBone;
            renderer.localBounds = source.localBounds;
            renderer.updateWhenOffscreen = source.updateWhenOffscreen;
            renderer.quality = source.quality;

            renderer.sharedMaterials = source.sharedMaterials;
            // The shadow-only source already casts the full shadow, so a shadow from the copy
            // would double it.
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = source.receiveShadows;
            renderer.lightProbeUsage = source.lightProbeUsage;
            renderer.reflectionProbeUsage = source.reflectionProbeUsage;
            renderer.motionVectorGenerationMode = source.motionVectorGenerationMode;
            renderer.skinnedMotionVectors = source.skinnedMotionVectors;

            return new Copy { Source = source, SourceMesh = source.sharedMesh, Renderer = renderer };
        }

        /// <summary>
        /// Returns false once a source or copy is destroyed or a source's mesh has been swapped,
        /// which makes Update rebuild. An empty list counts as current.
        /// </summary>
        private static bool CopiesCurrent()
        {
            foreach (var copy in Copies)
            {
                if (copy.Source == null || copy.Renderer == null || copy.Source.sharedMesh != copy.SourceMesh) return false;
            }
            return true;
        }

        private static void SyncCopies(Player player)
        {
            if (_block == null) _block = new MaterialPropertyBlock();

            var parentScale = player.transform.lossyScale;
            foreach (var copy in Copies)
            {
                var source = copy.Source.transform;
                var dest = copy.Renderer.transform;
                // The copy sits directly under the player rather than under the source's parents,
                // so it takes the source's world pose.
                dest.SetPositionAndRotation(source.position, source.rotation);

                // lossyScale includes the player's own scale, so divide it out -- a resized
                // character would otherwise draw the copy at the wrong size.
                var scale = source.lossyScale;
                // Example: a source with lossy scale (2,2,2) under a player scaled (2,2,2) gives
                // the copy a local scale of (1,1,1).
                dest.localScale = new Vector3(scale.x / parentScale.x, scale.y / parentScale.y, scale.z / parentScale.z);

                // The copy draws only while the source would, so gear the game disables also hides
                // its copy.
                copy.Renderer.enabled = copy.Source.enabled && copy.Source.gameObject.activeInHierarchy;

                // Follow material swaps and per-renderer properties of the source.
                copy.Source.GetSharedMaterials(SourceMaterials);
                copy.Renderer.GetSharedMaterials(CopyMaterials);
                // sharedMaterials is assigned only when the lists differ, not every frame.
                if (!SameMaterials()) copy.Renderer.sharedMaterials = copy.Source.sharedMaterials;

                // The property block is copied every frame, so per-renderer values set on the
                // source also reach the copy.
                copy.Source.GetPropertyBlock(_block);
                copy.Renderer.SetPropertyBlock(_block);
            }
        }

        /// <summary>
        /// Compares the two lists filled just before, by reference and in order.
        /// </summary>
        private static bool SameMaterials()
        {
            if (SourceMaterials.Count != CopyMaterials.Count) return false;
            for (var i = 0; i < SourceMaterials.Count; i++)
            {
                if (SourceMaterials[i] != CopyMaterials[i]) return false;
            }
            return true;
        }

        // ----- head lights ------------------------------------------------------------

        // Lights on the helmet point along the camera while in first person and get their
        // own rotation back afterwards.
        private static readonly Dictionary<Light, Quaternion> AimedLights = new Dictionary<Light, Quaternion>();
        private static readonly List<Light> Lights = new List<Light>();

        /// <summary>
        /// Lights under the active helmet take the camera's world rotation each frame, and each
        /// light's local rotation is saved the first time it is seen. With no helmet or no camera,
        /// the saved rotations are put back.
        /// </summary>
        private static void AimHeadLights(Player player)
        {
            var helmet = player.m_visEquipment != null ? player.m_visEquipment.m_helmetItemInstance : null;
            var camera = Utils.GetMainCamera();
            if (helmet == null || camera == null)
            {
                RestoreLights();
                return;
            }

            // Inactive lights are not collected, so only lights on active objects are turned.
            helmet.GetComponentsInChildren(false, Lights);
            foreach (var light in Lights)
            {
                if (!AimedLights.ContainsKey(light)) AimedLights[light] = light.transform.localRotation;
                light.transform.rotation = camera.transform.rotation;
            }
        }

        private static void RestoreLights()
        {
            // Lights destroyed along with an old helmet are skipped. Clearing the map lets a new
            // helmet's lights save fresh rotations.
            foreach (var pair in AimedLights)
            {
                if (pair.Key != null) pair.Key.transform.localRotation = pair.Value;
            }
            AimedLights.Clear();
        }

        // ----- public entry points ----------------------------------------------------

        public static void Update(Player player, bool firstPerson)
        {
            // NearFoliage is told the mode before the early exit, so it also hears when first
            // person ends.
            NearFoliage.Update(firstPerson);

            // Leaving first person, or losing the player or its visual, undoes everything on every
            // such frame. With nothing saved, both restores only reset state.
            if (!firstPerson || player == null || player.m_visual == null)
            {
                RestoreHead();
                RestoreLights();
                return;
            }

            AimHeadLights(player);

            // Restoring before HideHead means the new pass saves the game's own shadow modes, not
            // the shadow-only ones.
            if (!_applied || _dirty || _player != player || !CopiesCurrent())
            {
                RestoreHead();
                HideHead(player);
            }

            // Sync runs after any rebuild, so new copies get their pose before they are drawn.
            SyncCopies(player);
        }

        // Called after VisEquipment.UpdateLodgroup, which can swap the meshes the copies were built from.
        public static void GearChanged(VisEquipment equipment)
        {
            // Only the local player's equipment matters, and only while the head is hidden. The
            // rebuild itself waits for the next Update.
            var player = Player.m_localPlayer;
            if (_applied && player != null && equipment == player.m_visEquipment) _dirty = true;
        }

        public static void Restore()
        {
            // This is the full teardown for callers outside Update, and it also resets
            // NearFoliage.
            RestoreHead();
            RestoreLights();
            NearFoliage.Restore();
        }
    }
}
