// The Unity engine stand-in's other namespaces (see UnityEngine.cs).
using System.Linq;

namespace UnityEngine.UI
{
    public class Image : Component { public Sprite sprite; public Color color = Color.white; }
    public class Text : Component { public string text; }
    public class Button : Component { }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        public static EventSystem current = new EventSystem();
        public bool IsPointerOverGameObject() => Engine.pointerOverUI;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            // Unloading and rebuilding happen at once here, while Unity completes LoadScene in the
            // next frame.
            Engine.roots.Where(o => !o.keep).ToList().ForEach(Object.Destroy);
            Engine.buildScene(sceneName);
        }
    }
}
