// Stand-in for the UnityEngine.UIElements namespace (part of the Unity engine, which can't run here); src/ only imports it.
namespace UnityEngine.UIElements
{
    /// <summary>Placeholder so the namespace exists.</summary>
    public class VisualElement
    {
    }
}
