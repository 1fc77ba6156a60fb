// Stand-in for the Unity engine's modules that the scripts use (UI, EventSystems, Playables, SceneManagement and
// TextMeshPro's TMPro), written from their callers. Scenes are builders that the host registers by name.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current;
        // Set by the host while the pointer is over a UI element.
        public bool pointerOverGameObject;

        private void Awake() => current = this;

        public bool IsPointerOverGameObject() => pointerOverGameObject;
    }

    public class PointerEventData { }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }
}

namespace UnityEngine.Playables
{
    public class PlayableDirector : MonoBehaviour
    {
        public double time;
        private bool playing;

        public void Play() => playing = true;

        private void Update() {
            if (playing) {
                time += Time.deltaTime;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        // What builds each scene's objects, registered by the host under the scene's name.
        public static Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static string activeScene;

        public static Scene GetActiveScene() => new Scene { name = activeScene };

        public static void LoadScene(string sceneName) {
            foreach (GameObject go in GameObject.all.ToArray()) {
                if (!go.kept && go.transform.parent == null) {
                    Object.Destroy(go);
                }
            }
            activeScene = sceneName;
            builders[sceneName]();
            Engine.Awaken();
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : Behaviour
    {
        public string text;

        public void SetText(string value) => text = value;
    }
}
