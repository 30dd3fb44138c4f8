// Stand-in for Unity UI and TextMeshPro: the layout and text components the plug-in builds its
// key hints from, with a plain preferred-size layout (text is half its font size wide a letter).
using System.Linq;
using UnityEngine;

namespace UnityEngine.UI
{
    public class RectOffset
    {
        public int left, right, top, bottom;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : Behaviour
    {
        public float spacing { get; set; }
        public TextAnchor childAlignment { get; set; }
        public bool childControlWidth { get; set; }
        public bool childControlHeight { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public RectOffset padding { get; set; } = new RectOffset();
        internal abstract bool Horizontal { get; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override bool Horizontal => true;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override bool Horizontal => false;
    }

    public class ContentSizeFitter : Behaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    public class LayoutElement : Behaviour
    {
        public float minWidth { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
        public float flexibleWidth { get; set; } = -1f;
        public float flexibleHeight { get; set; } = -1f;
    }

    public class Image : Behaviour
    {
        public bool preserveAspect { get; set; }
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public static class LayoutUtility
    {
        public static float GetPreferredWidth(RectTransform rect) => Preferred(rect, true);

        public static float GetPreferredHeight(RectTransform rect) => Preferred(rect, false);

        private static float Preferred(Transform t, bool width)
        {
            var element = t.GetComponent<LayoutElement>();
            float own = element == null ? -1f : width ? element.preferredWidth : element.preferredHeight;
            if (own >= 0f) return own;
            var text = t.GetComponent<TMPro.TextMeshProUGUI>();
            if (text != null) return width ? (text.text ?? "").Length * text.fontSize * 0.5f : text.fontSize;
            var group = t.GetComponent<HorizontalOrVerticalLayoutGroup>();
            if (group == null) return width ? ((RectTransform)t).sizeDelta.x : ((RectTransform)t).sizeDelta.y;
            // Each child adds its preferred size, but Unity's layout groups take a child's own
            // rect size instead when childControlWidth or childControlHeight is off, and those
            // flags are not read here.
            var sizes = Enumerable.Range(0, t.childCount).Select(t.GetChild)
                .Where(c => c.gameObject.activeSelf).Select(c => Preferred(c, width)).ToList();
            if (sizes.Count == 0) return 0f;
            bool along = group.Horizontal == width;
            float pad = width ? group.padding.left + group.padding.right : group.padding.top + group.padding.bottom;
            return pad + (along ? sizes.Sum() + group.spacing * (sizes.Count - 1) : sizes.Max());
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>Sizes each fitted rectangle under root to its preferred size.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform root)
        {
            var fitters = new System.Collections.Generic.List<ContentSizeFitter>();
            root.gameObject.GetComponentsInChildren(true, fitters);
            foreach (var fitter in fitters)
            {
                var rect = (RectTransform)fitter.transform;
                // Only PreferredSize changes a size here. MinSize keeps the current one, where
                // Unity fits to the minimum size, and the children of layout groups are neither
                // sized nor placed as Unity's rebuild does.
                rect.sizeDelta = new Vector2(
                    fitter.horizontalFit == ContentSizeFitter.FitMode.PreferredSize ? LayoutUtility.GetPreferredWidth(rect) : rect.sizeDelta.x,
                    fitter.verticalFit == ContentSizeFitter.FitMode.PreferredSize ? LayoutUtility.GetPreferredHeight(rect) : rect.sizeDelta.y);
            }
        }
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { Left, Center, Right }
    public enum TextWrappingModes { NoWrap, Normal }

    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text { get; set; } = "";
        public TextAlignmentOptions alignment { get; set; }
        public bool enableAutoSizing { get; set; }
        public float fontSize { get; set; } = 18f;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
    }
}
