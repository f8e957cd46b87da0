/*
 * Base for toolbar button behaviours: Setup subscribes PerformAction to the button's click and
 * ignores a null button.
 */
using ZenleVia.UnityUtils.Common.Attributes;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public abstract class ToolbarButtonAction : MonoBehaviour
    {
        public abstract void PerformAction();

        public virtual void Setup(ToolbarButton button)
        {
            if (button != null) button.onClick.AddListener(PerformAction);
        }
    }
}
