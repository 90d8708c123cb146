// Stand-in for Unity's assets and scene components (UnityEngine.Resources, TextAsset, Font, Sprite,
// Material, MeshRenderer, TextMesh, Animator, AudioSource, CanvasGroup, JsonUtility). Nothing is drawn
// or heard: an Animator keeps its last trigger and an AudioSource logs what it plays. Resources are
// the files of the game's Resources folder, copied beside the assembly.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text;
    }

    public class Font : Object { }

    public class Sprite : Object { }

    public static class Resources
    {
        /// <summary>
        /// The file at path (without its extension) under Resources, or null when there is none;
        /// a text asset holds the file's text.
        /// </summary>
        public static T Load<T>(string path) where T : Object, new()
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            if (file == null) return null;
            var asset = new T { name = Path.GetFileNameWithoutExtension(file) };
            if (asset is TextAsset text) text.text = File.ReadAllText(file);
            return asset;
        }

        public static Object Load(string path) => Load<TextAsset>(path);
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
    }

    public class Material
    {
        public Vector2 mainTextureScale;
    }

    public class MeshRenderer : Component
    {
        public Material material = new Material();
    }

    public class TextMesh : Component
    {
        public string text;
        public Font font;
    }

    public class AnimatorControllerParameter
    {
        public string name;
    }

    public class Animator : Behaviour
    {
        public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];
        public string lastTrigger;

        public void SetTrigger(string name) { lastTrigger = name; }
    }

    public class AudioSource : Behaviour
    {
        public float pitch = 1f;

        public void Play() => Debug.Log($"[sound] {name} (pitch {pitch:0.00})");
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }
}
