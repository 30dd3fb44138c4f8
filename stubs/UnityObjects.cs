// Stand-in for Unity's object model (Object, GameObject, Component, MonoBehaviour, Transform,
// RectTransform, Camera, Renderer, Mesh, Material, Animator, Light, Time, Screen, Input, Resources).
// Only the members the plug-in calls; transforms really compose and objects really clone.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        internal static readonly List<Object> Live = new List<Object>();
        private int _id = ++_nextId;
        internal bool Destroyed;

        public Object() { Live.Add(this); }
        public virtual string name { get; set; } = "";
        public int GetInstanceID() => _id;

        private static bool IsNull(Object o) => o is null || o.Destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => _id;

        /// <summary>
        /// Destroys at once here. Unity's Destroy only marks the object and removes it at the end
        /// of the current frame, so Unity code that checks the object later in that frame still
        /// finds it alive.
        /// </summary>
        public static void Destroy(Object o) => DestroyImmediate(o);

        public static void DestroyImmediate(Object o)
        {
            if (IsNull(o)) return;
            o.Destroyed = true;
            Live.Remove(o);
            if (o is GameObject go)
            {
                go.transform.SetParent(null, false);
                foreach (Transform child in go.transform.Children.ToList())
                    DestroyImmediate(child.gameObject);
                foreach (Component c in go.Components)
                {
                    c.Destroyed = true;
                    Live.Remove(c);
                }
            }
            else if (o is Component c)
            {
                c.gameObject.Components.Remove(c);
            }
        }

        /// <summary>
        /// Clones only the object given, so a Component copy comes back with no gameObject. Unity's
        /// Instantiate of a component copies its whole game object and returns the matching
        /// component on the copy.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)original.Clone(null);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            T copy = (T)original.Clone(null);
            if (copy is GameObject go)
                go.transform.SetParent(parent, worldPositionStays);
            return copy;
        }

        internal virtual Object Clone(GameObject owner)
        {
            Object copy = (Object)MemberwiseClone();
            copy.Register();
            return copy;
        }

        internal void Register()
        {
            _id = ++_nextId;
            Live.Add(this);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool _active = true;

        public GameObject(string name = "GameObject", params Type[] components)
        {
            this.name = name;
            Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (Type type in components)
                if (!typeof(Transform).IsAssignableFrom(type))
                    AddComponent(type);
        }

        private GameObject(bool bare) { }

        public int layer { get; set; }
        public Transform transform { get; private set; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => _active = value;

        private T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            if (component is Transform t) transform = t;
            Components.Add(component);
            return component;
        }

        public Component AddComponent(Type type) => Attach((Component)Activator.CreateInstance(type));
        public T AddComponent<T>() where T : Component, new() => Attach(new T());
        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>()
        {
            var list = new List<T>();
            GetComponentsInChildren(false, list);
            return list.FirstOrDefault();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            Collect(includeInactive, result);
        }

        private void Collect<T>(bool includeInactive, List<T> result)
        {
            if (!includeInactive && !activeInHierarchy) return;
            result.AddRange(Components.OfType<T>());
            foreach (Transform child in transform.Children)
                child.gameObject.Collect(includeInactive, result);
        }

        internal override Object Clone(GameObject owner)
        {
            // The copy keeps the original's name, unlike Unity, which appends "(Clone)" to the
            // name of the instantiated root.
            var copy = new GameObject(true) { name = name, layer = layer, _active = _active };
            foreach (Component c in Components)
                copy.Attach((Component)c.Clone(copy));
            foreach (Transform child in transform.Children)
                ((GameObject)child.gameObject.Clone(null)).transform.SetParent(copy.transform, false);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject != null ? gameObject.name : base.name; set => base.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal override Object Clone(GameObject owner)
        {
            var copy = (Component)base.Clone(owner);
            copy.gameObject = owner;
            return copy;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        internal List<Transform> Children = new List<Transform>();
        private Transform _parent;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get => _parent;
            set => SetParent(value, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            _parent?.Children.Remove(this);
            _parent = newParent;
            _parent?.Children.Add(this);
            // Only position and rotation are kept, and localScale is left as it was, whereas Unity
            // also rescales the child to keep its world scale. No check here stops a transform
            // from becoming its own ancestor, which Unity refuses.
            if (worldPositionStays)
                SetPositionAndRotation(pos, rot);
        }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

        public Vector3 eulerAngles => rotation.eulerAngles;

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public int childCount => Children.Count;
        public Transform GetChild(int index) => Children[index];

        public void SetPositionAndRotation(Vector3 pos, Quaternion rot)
        {
            rotation = rot;
            position = pos;
        }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            Vector3 s = lossyScale;
            return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
        }

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t._parent)
                if (t == other) return true;
            return false;
        }

        public Transform Find(string childName) => Children.FirstOrDefault(c => c.gameObject.name == childName);

        internal override Object Clone(GameObject owner)
        {
            var copy = (Transform)base.Clone(owner);
            copy.Children = new List<Transform>();
            copy._parent = null;
            return copy;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; }

        public void GetWorldCorners(Vector3[] corners)
        {
            Vector3 s = lossyScale;
            float w = sizeDelta.x * s.x, h = sizeDelta.y * s.y;
            Vector3 min = position - new Vector3(w * pivot.x, h * pivot.y, 0f);
            corners[0] = min;
            corners[1] = min + new Vector3(0f, h, 0f);
            corners[2] = min + new Vector3(w, h, 0f);
            corners[3] = min + new Vector3(w, 0f, 0f);
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Starts at 65 in this stub, while a new Unity camera starts at 60.
        /// </summary>
        public float fieldOfView { get; set; } = 65f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>Pixels from the bottom left, and the depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float half = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * local.z;
            return new Vector3((local.x / (half * aspect) + 1f) * 0.5f * Screen.width, (local.y / half + 1f) * 0.5f * Screen.height, local.z);
        }
    }

    public class Light : Behaviour { }

    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

    public enum HumanBodyBones { Hips, Spine, Chest, UpperChest, Neck, Head }

    public class Animator : Behaviour
    {
        public AnimatorCullingMode cullingMode { get; set; } = AnimatorCullingMode.CullUpdateTransforms;
        // The host names bones by their game object names.
        public Transform GetBoneTransform(HumanBodyBones bone)
        {
            var all = new List<Transform>();
            gameObject.GetComponentsInChildren(true, all);
            return all.FirstOrDefault(t => t.gameObject.name == bone.ToString());
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        /// <summary>
        /// True here only after SetFloat has stored that id, where Unity answers from the
        /// properties that the material's shader declares.
        /// </summary>
        public bool HasProperty(int id) => _floats.ContainsKey(id);
        public float GetFloat(int id) => _floats.TryGetValue(id, out float v) ? v : 0f;
        public void SetFloat(int id, float value) => _floats[id] = value;
    }

    public static class Shader
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        public static int PropertyToID(string name) =>
            Ids.TryGetValue(name, out int id) ? id : Ids[name] = Ids.Count + 1;
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, float> Floats = new Dictionary<int, float>();
    }

    public enum MeshTopology { Triangles, Lines }

    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }

    public class Mesh : Object
    {
        private List<int[]> _triangles = new List<int[]>();
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public bool isReadable { get; set; } = true;
        public int subMeshCount => _triangles.Count;
        /// <summary>
        /// Always Triangles in this stub, whatever the submesh holds, while Unity returns the
        /// topology each submesh was set with.
        /// </summary>
        public MeshTopology GetTopology(int submesh) => MeshTopology.Triangles;
        public int[] GetTriangles(int submesh) => (int[])_triangles[submesh].Clone();

        /// <summary>
        /// Grows the submesh list to fit the index. Unity does not, and rejects the call with an
        /// error when the index is not below subMeshCount.
        /// </summary>
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds)
        {
            while (_triangles.Count <= submesh) _triangles.Add(new int[0]);
            _triangles[submesh] = triangles.ToArray();
        }

        internal override Object Clone(GameObject owner)
        {
            var copy = (Mesh)base.Clone(owner);
            copy._triangles = _triangles.Select(t => (int[])t.Clone()).ToList();
            return copy;
        }
    }

    public class Renderer : Component
    {
        private Material[] _materials = new Material[0];
        private Dictionary<int, float> _block = new Dictionary<int, float>();
        public bool enabled { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public Rendering.LightProbeUsage lightProbeUsage { get; set; }
        public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; }
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; }
        public Material[] sharedMaterials { get => (Material[])_materials.Clone(); set => _materials = (Material[])value.Clone(); }

        public void GetSharedMaterials(List<Material> result)
        {
            result.Clear();
            result.AddRange(_materials);
        }

        public void GetPropertyBlock(MaterialPropertyBlock block)
        {
            block.Floats.Clear();
            foreach (var pair in _block) block.Floats[pair.Key] = pair.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock block) => _block = new Dictionary<int, float>(block.Floats);

        internal override Object Clone(GameObject owner)
        {
            var copy = (Renderer)base.Clone(owner);
            copy._block = new Dictionary<int, float>(_block);
            return copy;
        }
    }

    public enum MotionVectorGenerationMode { Camera, Object, ForceNoMotion }
    public enum SkinQuality { Auto, Bone1, Bone2, Bone4 }


    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public Mesh sharedMesh { get; set; }
        public Bounds localBounds { get; set; }
        public bool updateWhenOffscreen { get; set; }
        public SkinQuality quality { get; set; }
        public bool skinnedMotionVectors { get; set; } = true;
    }

    public class Sprite : Object
    {
        public Rect rect;
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
    }

    /// <summary>Frame clock; the host advances it with Step.</summary>
    public static class Time
    {
        public static int frameCount { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; set; } = 1f / 60f;

        public static void Step()
        {
            frameCount++;
            unscaledTime += deltaTime;
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    /// <summary>Mouse state of this frame, set by the host.</summary>
    public static class Input
    {
        public static Vector2 mouseScrollDelta { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum LightProbeUsage { Off, BlendProbes }
    public enum ReflectionProbeUsage { Off, BlendProbes }
}

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Tab = 9, Escape = 27, Space = 32,
        Alpha1 = 49, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
    }
}
