using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// What a scene is made of, made the short way: objects, components, UI and their wiring.
    /// </summary>
    internal static class SceneObjects
    {
        public static GameObject Object(string name, GameObject parent = null, bool active = true)
        {
            var gameObject = new GameObject(name);
            if (parent != null)
            {
                // worldPositionStays false keeps the new object's local transform at identity
                // under the parent.
                gameObject.transform.SetParent(parent.transform, false);
            }
            // The active state is set before Add adds any component, so a component on an inactive
            // object is not awakened until the object is activated.
            gameObject.SetActive(active);
            return gameObject;
        }

        public static T Add<T>(string name, GameObject parent = null, bool active = true) where T : Component
        {
            return Object(name, parent, active).AddComponent<T>();
        }

        /// <summary>
        /// Sets serialized fields as the editor does: name, value, name, value, ...
        /// </summary>
        public static void Set(object target, params object[] namesAndValues)
        {
            // An odd number of arguments throws on the last name, and a name that is not a string
            // throws on the cast.
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                Host.SetField(target, (string)namesAndValues[i], namesAndValues[i + 1]);
            }
        }

        public static TextMeshProUGUI Text(string name, GameObject parent, string text = "")
        {
            var component = Add<TextMeshProUGUI>(name, parent);
            component.text = text;
            return component;
        }

        public static Image Image(string name, GameObject parent)
        {
            var image = Add<Image>(name, parent);
            image.sprite = Sprite(name);
            return image;
        }

        public static Button Button(string name, GameObject parent, UnityAction onClick)
        {
            var button = Add<Button>(name, parent);
            // Added through Host as a persistent listener, the way the editor wires one, not as a
            // runtime listener.
            Host.AddPersistentListener(button.onClick, onClick);
            return button;
        }

        /// <summary>
        /// A blank sprite standing in for art.
        /// </summary>
        public static Sprite Sprite(string name)
        {
            // A 1x1 texture fully covered by the sprite, with the pivot at its bottom-left corner.
            var sprite = UnityEngine.Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            sprite.name = name;
            return sprite;
        }

        public static Material Material(string name)
        {
            var material = new Material(Shader.Find("Unlit/Texture"));
            material.name = name;
            return material;
        }

        public static Camera Camera(string name, GameObject parent, bool active = true)
        {
            var camera = Add<Camera>(name, parent, active);
            camera.gameObject.tag = "MainCamera";
            return camera;
        }

        public static LineRenderer Line(string name, GameObject parent, int positionCount)
        {
            var line = Add<LineRenderer>(name, parent);
            // Fixes the number of points on the line.
            line.positionCount = positionCount;
            return line;
        }

        /// <summary>
        /// The HUD's time slider, kept in step with the playback by a SimulationHUDPanel.
        /// </summary>
        public static void TimeSlider(GameObject parent, Molecule molecule)
        {
            var panel = Add<SimulationHUDPanel>("Time", parent);
            Set(panel, "playback", molecule.Rendering, "simulation", molecule.Simulation, "timeSlider", Add<Slider>("Time Slider", panel.gameObject));
        }
    }
}
