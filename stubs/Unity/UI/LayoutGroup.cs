// Stand-in for uGUI's layout groups (part of the Unity engine, which can't run here).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Places its active children; the rectangles are computed on demand by GetChildRect.</summary>
    public abstract class LayoutGroup : UIBehaviour
    {
        /// <summary>Screen rectangle of a child, given this group's own screen rectangle.</summary>
        internal abstract Rect GetChildRect(Rect own, RectTransform child);
    }

    /// <summary>Children in a row (Horizontal) or column (Vertical) from the top left, each at its sizeDelta, spacing apart.</summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] private float m_Spacing;

        public float spacing { get => m_Spacing; set => m_Spacing = value; }

        private protected abstract bool Horizontal { get; }

        internal override Rect GetChildRect(Rect own, RectTransform child)
        {
            float offset = 0f;
            for (int i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i) is RectTransform c && c.gameObject.activeSelf)
                {
                    if (c == child)
                    {
                        break;
                    }
                    offset += (Horizontal ? c.sizeDelta.x : c.sizeDelta.y) + m_Spacing;
                }
            }
            Vector2 size = child.sizeDelta;
            return Horizontal
                ? new Rect(own.x + offset, own.yMax - size.y, size.x, size.y)
                : new Rect(own.x, own.yMax - offset - size.y, size.x, size.y);
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        private protected override bool Horizontal => true;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        private protected override bool Horizontal => false;
    }
}
