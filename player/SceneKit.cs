/*
 * Builds scene objects in code. Root makes an inactive top-level object, and Child, Text, Button
 * and Input hang UI objects beneath it. Set fills serialized fields, private ones included, by
 * reflection and returns the target, so calls chain. Roots stay inactive until the caller switches
 * them on, so no component wakes before Set has filled its references.
 */
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZenleVia.PlanetFactory.Player
{
    /// <summary>
    /// What the editor does for a scene: makes objects, adds components and fills their serialized
    /// fields. A scene's roots are built inactive and switched on at the end, so Awake sees its references.
    /// </summary>
    public static class SceneKit
    {
        public static GameObject Root(string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            // The components are added while the object is inactive, so none of them is awake yet.
            foreach (Type type in components) go.AddComponent(type);
            return go;
        }

        public static GameObject Child(Transform parent, string name, params Type[] components)
        {
            var go = new GameObject(name, typeof(RectTransform));
            // With false, the child keeps its local values. Under an inactive root it is inactive
            // in the hierarchy too.
            go.transform.SetParent(parent, false);
            foreach (Type type in components) go.AddComponent(type);
            return go;
        }

        /// <summary>Sets a serialized field (or a [field: SerializeField] property's backing field) by name.</summary>
        public static T Set<T>(this T target, string field, object value) where T : class
        {
            // GetField with DeclaredOnly sees one class at a time, so the loop climbs base types
            // to reach a private field declared in a parent; the most derived match wins. An
            // unknown name throws MissingFieldException instead of being ignored.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                FieldInfo info = type.GetField(field, flags) ?? type.GetField($"<{field}>k__BackingField", flags);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return target;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        public static TMP_Text Text(Transform parent, string name, string text)
        {
            var label = Child(parent, name, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
            label.text = text;
            return label;
        }

        public static Button Button(Transform parent, string name, string label)
        {
            GameObject go = Child(parent, name, typeof(Image), typeof(Button));
            // The label child is named Text, and Commands reads it through TMP_Text when matching
            // clicks.
            Text(go.transform, "Text", label);
            return go.GetComponent<Button>();
        }

        public static TMP_InputField Input(Transform parent, string name, string placeholder)
        {
            GameObject go = Child(parent, name, typeof(Image), typeof(TMP_InputField));
            var field = go.GetComponent<TMP_InputField>();
            field.placeholder = Text(go.transform, "Placeholder", placeholder);
            return field;
        }
    }
}
