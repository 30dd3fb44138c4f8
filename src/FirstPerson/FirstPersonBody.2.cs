using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace BetterCamera.FirstPerson
{
    // Which parts of the player model the first-person camera still sees.
    //
    // Renderers under the head bone and worn helmet, hair and beard only cast shadows. Any other skinned
    // renderer with head bones is drawn by a duplicate whose mesh keeps only the triangles without head
    // vertices; the cut is kept as a duplicate mesh so the original asset stays untouched. Meshes that cannot
    // be read are left as they are, and a mesh whose every triangle is head only casts shadows.
    internal static class FirstPersonBody
    {
        /// <summary>
        /// SourceMesh records the mesh the cut was made from, so a swapped mesh on the source can
        /// be detected.
        /// </summary>
        private sealed class Copy
        {
            public SkinnedMeshRenderer Source;
            public Mesh SourceMesh;
            public SkinnedMeshRenderer Renderer;
        }

        // Vertices are weighted across up to four bones; a vertex goes with the head when half or more of its
        // influence is head.
        private const float HeadWeightCutoff = 0.5f;

        /// <summary>
        /// Original shadow modes, recorded once per renderer so a second call never stores
        /// ShadowsOnly as the original.
        /// </summary>
        private static readonly Dictionary<Renderer, ShadowCastingMode> ShadowOnly = new Dictionary<Renderer, ShadowCastingMode>();
        private static readonly List<Copy> Copies = new List<Copy>();
        /// <summary>
        /// Memo per source mesh; null is cached too, so unreadable or uncut meshes are not retried.
        /// Entries survive RestoreHead.
        /// </summary>
        private static readonly Dictionary<Mesh, Mesh> Trimmed = new Dictionary<Mesh, Mesh>();
        /// <summary>
        /// Source meshes whose every triangle was head.
        /// </summary>
        private static readonly HashSet<Mesh> AllHead = new HashSet<Mesh>();
        private static readonly List<Renderer> Renderers = new List<Renderer>();
        private static readonly List<Material> SourceMaterials = new List<Material>();
        private static readonly List<Material> CopyMaterials = new List<Material>();

        private static MaterialPropertyBlock _block;
        private static Player _player;
        private static Animator _animator;
        private static AnimatorCullingMode _animatorCulling;
        private static bool _applied;
        private static bool _dirty;

        // Called every frame. Idempotent once applied.
        public static void Update(Player player, bool firstPerson)
        {
            NearFoliage.Update(firstPerson);
            // Leaving first person or losing the player undoes the head and lights; NearFoliage
            // already restored itself above.
            if (!firstPerson || player == null || player.m_visual == null)
            {
                RestoreHead();
                RestoreLights();
                return;
            }

            AimHeadLights(player);

            // Rebuild when never applied, gear changed, the player changed or a copy lost its
            // source or mesh. Restoring first keeps shadow records and copies from piling up.
            if (!_applied || _dirty || _player != player || !CopiesCurrent())
            {
                RestoreHead();
                HideHead(player);
            }

            // Every frame, since the copies must follow the animated originals.
            SyncCopies(player);
        }

        // Equipment changed: if it was ours, redo the head next frame.
        public static void GearChanged(VisEquipment equipment)
        {
            Player player = Player.m_localPlayer;
            if (_applied && player != null && equipment == player.m_visEquipment)
                _dirty = true;
        }

        // Back to the vanilla body. Safe to call when nothing was applied.
        public static void Restore()
        {
            RestoreHead();
            RestoreLights();
            NearFoliage.Restore();
        }

        private static void HideHead(Player player)
        {
            // Flags are set before the head check, so a player without a head bone counts as
            // applied and is not retried every frame.
            _player = player;
            _applied = true;
            _dirty = false;

            Transform head = player.m_head;
            if (head == null) return;

            KeepAnimating(player);

            VisEquipment equipment = player.m_visEquipment;
            // Inactive renderers are included, so gear that becomes active later is already
            // handled.
            player.m_visual.GetComponentsInChildren(true, Renderers);
            foreach (Renderer renderer in Renderers)
            {
                if (renderer.transform.IsChildOf(head) || WornOnHead(equipment, renderer.transform))
                {
                    MakeShadowOnly(renderer);
                    continue;
                }

                if (!(renderer is SkinnedMeshRenderer skinned) || !SkinnedToHead(skinned, head)) continue;

                Mesh mesh = TrimmedMesh(skinned, head, out bool allHead);
                if (allHead)
                {
                    // Only head, so the whole thing can go.
                    MakeShadowOnly(skinned);
                    continue;
                }

                // A mesh that is unreadable or has nothing to cut stays fully visible.
                if (mesh == null) continue;

                // The original keeps casting the shadow; the copy draws the visible body.
                MakeShadowOnly(skinned);
                Copies.Add(MakeCopy(player, skinned, mesh));
            }
            // The shared list is emptied so it keeps no renderers between calls.
            Renderers.Clear();
        }

        // The animator always animates while first person is on; its previous culling mode is restored later.
        private static void KeepAnimating(Player player)
        {
            _animator = player.m_visual.GetComponent<Animator>();
            if (_animator != null)
            {
                // Keeps the bones moving whatever Unity decides about the body's visibility.
                _animatorCulling = _animator.cullingMode;
                _animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            }
        }

        // Renderers that are part of the worn helmet, hair or beard instances.
        private static bool WornOnHead(VisEquipment equipment, Transform renderer)
        {
            return equipment != null
                && (IsPartOf(renderer, equipment.m_helmetItemInstance)
                    || IsPartOf(renderer, equipment.m_hairItemInstance)
                    || IsPartOf(renderer, equipment.m_beardItemInstance));
        }

        private static bool IsPartOf(Transform renderer, GameObject item)
        {
            return item != null && renderer.IsChildOf(item.transform);
        }

        private static void MakeShadowOnly(Renderer renderer)
        {
            if (!ShadowOnly.ContainsKey(renderer)) ShadowOnly[renderer] = renderer.shadowCastingMode;
            renderer.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
        }

        // A renderer belongs to the head when any of its bones lives under the head transform.
        private static bool SkinnedToHead(SkinnedMeshRenderer renderer, Transform head)
        {
            Transform[] bones = renderer.bones;
            for (int i = 0; i < bones.Length; i++)
            {
                Transform bone = bones[i];
                // The Unity bool check also treats destroyed bones as missing.
                if (bone && bone.IsChildOf(head)) return true;
            }
            return false;
        }

        // The renderer's shared mesh with its head triangles removed, memoised per source mesh. Null when
        // there is nothing to cut, nothing would be left, or the mesh cannot be read. allHead says the cut
        // left nothing.
        private static Mesh TrimmedMesh(SkinnedMeshRenderer renderer, Transform head, out bool allHead)
        {
            Mesh source = renderer.sharedMesh;
            allHead = false;
            if (source == null) return null;

            if (!Trimmed.TryGetValue(source, out Mesh mesh))
            {
                mesh = source.isReadable ? CutHead(source, renderer.bones, head) : null;
                Trimmed[source] = mesh;
            }
            // Read even on a memo hit, since a cached null alone cannot tell an all-head mesh from
            // an unreadable one.
            allHead = AllHead.Contains(source);
            return mesh;
        }

        // A copy of the mesh without the triangles that touch a head vertex. Returns null when nothing was
        // head or nothing was kept.
        private static Mesh CutHead(Mesh mesh, Transform[] bones, Transform head)
        {
            // headBone[i] says whether bone i of the renderer's bone array sits under the head.
            var headBone = new bool[bones.Length];
            for (int i = 0; i < bones.Length; i++)
                headBone[i] = bones[i] != null && bones[i].IsChildOf(head);

            BoneWeight[] weights = mesh.boneWeights;
            var dropped = new bool[weights.Length];
            for (int i = 0; i < weights.Length; i++)
            {
                BoneWeight weight = weights[i];
                // E.g. 0.6 on a head bone and 0.4 on a chest bone sums to 0.6, so the vertex is
                // dropped; 0.3 and 0.7 keeps it.
                float headWeight = HeadWeight(headBone, weight.boneIndex0, weight.weight0)
                    + HeadWeight(headBone, weight.boneIndex1, weight.weight1)
                    + HeadWeight(headBone, weight.boneIndex2, weight.weight2)
                    + HeadWeight(headBone, weight.boneIndex3, weight.weight3);
                dropped[i] = headWeight >= HeadWeightCutoff;
            }

            // Instantiate copies the whole mesh, so only the index lists are rewritten and the
            // source asset is untouched.
            var trimmed = Object.Instantiate(mesh);
            trimmed.name = mesh.name + " (first person)";

            int cut = 0, kept = 0;
            var remaining = new List<int>();
            for (int submesh = 0; submesh < mesh.subMeshCount; submesh++)
            {
                // Line and point submeshes keep every index; SetTriangles would error on them.
                if (mesh.GetTopology(submesh) != MeshTopology.Triangles) continue;

                int[] triangles = mesh.GetTriangles(submesh);
                remaining.Clear();
                for (int i = 0; i + 2 < triangles.Length; i += 3)
                {
                    // A triangle goes if any corner is dropped, so the cut edge leans towards
                    // removing.
                    if (dropped[triangles[i]] || dropped[triangles[i + 1]] || dropped[triangles[i + 2]])
                    {
                        cut++;
                        continue;
                    }
                    remaining.Add(triangles[i]);
                    remaining.Add(triangles[i + 1]);
                    remaining.Add(triangles[i + 2]);
                }
                // Counts indices, not triangles; it is only compared with zero.
                kept += remaining.Count;
                // Bounds are not recalculated; the copy takes localBounds from the source
                // renderer.
                trimmed.SetTriangles(remaining, submesh, false);
            }

            // Recorded so TrimmedMesh can report allHead for this source.
            if (cut > 0 && kept == 0) AllHead.Add(mesh);
            if (cut == 0 || kept == 0)
            {
                Object.Destroy(trimmed);
                return null;
            }
            Jotunn.Logger.LogInfo($"First person: cut {cut} head triangles from {mesh.name}");
            return trimmed;
        }

        private static float HeadWeight(bool[] headBone, int index, float weight)
        {
            // Out-of-range bone indices add nothing instead of throwing.
            return index >= 0 && index < headBone.Length && headBone[index] ? weight : 0;
        }

        // A duplicate of the renderer with the trimmed mesh, kept in step with the original every frame. The
        // original keeps casting the shadow.
        private static Copy MakeCopy(Player player, SkinnedMeshRenderer source, Mesh trimmed)
        {
            var holder = new GameObject(source.name + " (first person)")
            {
                layer = source.gameObject.layer,
            };
            // Parented to the player root rather than the skeleton; SyncCopies sets its world pose
            // every frame.
            holder.transform.SetParent(player.transform, false);

            var skinned = holder.AddComponent<SkinnedMeshRenderer>();
            skinned.sharedMesh = trimmed;
            // Sharing the source's bones makes the copy deform with the same animated skeleton.
            skinned.bones = source.bones;
            skinned.rootBone = source.rootBone;
            skinned.localBounds = source.localBounds;
            skinned.updateWhenOffscreen = source.updateWhenOffscreen;
            skinned.quality = source.quality;
            skinned.sharedMaterials = source.sharedMaterials;
            // It casts the real body's shadow, so it must not cast one of its own too.
            skinned.shadowCastingMode = ShadowCastingMode.Off;
            skinned.receiveShadows = source.receiveShadows;
            skinned.lightProbeUsage = source.lightProbeUsage;
            skinned.reflectionProbeUsage = source.reflectionProbeUsage;
            skinned.motionVectorGenerationMode = source.motionVectorGenerationMode;
            skinned.skinnedMotionVectors = source.skinnedMotionVectors;

            return new Copy { Source = source, SourceMesh = source.sharedMesh, Renderer = skinned };
        }

        private static bool CopiesCurrent()
        {
            foreach (Copy copy in Copies)
            {
                // A destroyed source or copy, or a changed shared mesh on the source, makes the
                // copies stale.
                if (copy.Source == null || copy.Renderer == null || copy.Source.sharedMesh != copy.SourceMesh)
                    return false;
            }
            return true;
        }

        private static void SyncCopies(Player player)
        {
            if (_block == null) _block = new MaterialPropertyBlock();

            Vector3 body = player.transform.lossyScale;
            foreach (Copy copy in Copies)
            {
                // The copy sits as a child of the player root, so the root's scale is divided back out.
                Transform source = copy.Source.transform;
                Transform followed = copy.Renderer.transform;
                followed.SetPositionAndRotation(source.position, source.rotation);
                Vector3 scale = source.lossyScale;
                // E.g. a source scale of 1.2 under a root scale of 1.2 gives a local scale of 1.
                followed.localScale = new Vector3(scale.x / body.x, scale.y / body.y, scale.z / body.z);

                // The copy is hidden along with its source, also when the source's object is
                // inactive.
                copy.Renderer.enabled = copy.Source.enabled && copy.Source.gameObject.activeInHierarchy;

                copy.Source.GetSharedMaterials(SourceMaterials);
                copy.Renderer.GetSharedMaterials(CopyMaterials);
                // The list overloads compare without allocating; the array is only assigned when
                // the materials differ.
                if (!SameMaterials()) copy.Renderer.sharedMaterials = copy.Source.sharedMaterials;

                // The copy carries the original's per-renderer material properties.
                copy.Source.GetPropertyBlock(_block);
                copy.Renderer.SetPropertyBlock(_block);
            }
        }

        private static bool SameMaterials()
        {
            if (SourceMaterials.Count != CopyMaterials.Count) return false;
            for (int i = 0; i < SourceMaterials.Count; i++)
                if (SourceMaterials[i] != CopyMaterials[i]) return false;
            return true;
        }

        private static void RestoreHead()
        {
            foreach (KeyValuePair<Renderer, ShadowCastingMode> pair in ShadowOnly)
                if (pair.Key != null) pair.Key.shadowCastingMode = pair.Value;
            ShadowOnly.Clear();

            foreach (Copy copy in Copies)
                if (copy.Renderer != null) Object.Destroy(copy.Renderer.gameObject);
            Copies.Clear();

            if (_animator != null) _animator.cullingMode = _animatorCulling;
            _animator = null;

            // Cleared so the next first-person frame rebuilds from scratch.
            _applied = false;
            _dirty = false;
            _player = null;
        }

        // Lights on the worn helmet are turned to where the camera looks.
        private static readonly Dictionary<Light, Quaternion> AimedLights = new Dictionary<Light, Quaternion>();
        private static readonly List<Light> Lights = new List<Light>();

        private static void AimHeadLights(Player player)
        {
            GameObject helmet = player.m_visEquipment != null ? player.m_visEquipment.m_helmetItemInstance : null;
            UnityEngine.Camera camera = Utils.GetMainCamera();
            if (helmet == null || camera == null)
            {
                RestoreLights();
                return;
            }

            // Only active lights are aimed; their rotation is set in world space each frame.
            helmet.GetComponentsInChildren(false, Lights);
            foreach (Light light in Lights)
            {
                // The local rotation is stored, so restoring puts the light back relative to the
                // helmet.
                if (!AimedLights.ContainsKey(light)) AimedLights[light] = light.transform.localRotation;
                light.transform.rotation = camera.transform.rotation;
            }
        }

        private static void RestoreLights()
        {
            foreach (KeyValuePair<Light, Quaternion> pair in AimedLights)
                if (pair.Key != null) pair.Key.transform.localRotation = pair.Value;
            AimedLights.Clear();
        }
    }
}
