// Stand-in for Unity's UnityEngine.Resources, TextAsset and ScriptableObject (headless engine): text assets from the output's Resources folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;

        internal TextAsset(byte[] bytes) { data = bytes; }

        public string text
        {
            get
            {
                int bom = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, bom, data.Length - bom);
            }
        }

        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, TextAsset> loaded = new Dictionary<string, TextAsset>();
        static readonly string[] extensions = { "", ".json", ".txt", ".bytes" };

        // Only text assets ship in Resources/: <name>, or <name> with .json, .txt or .bytes.
        public static T Load<T>(string path) where T : Object
        {
            // Only TextAsset, or a type TextAsset derives from, can load here; any other type
            // gives null at once, where Unity loads prefabs, textures and other assets from
            // Resources.
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset))) return null;
            if (loaded.TryGetValue(path, out var cached) && cached) return cached as T;
            foreach (var ext in extensions)
            {
                var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
                if (!File.Exists(file)) continue;
                var asset = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                loaded[path] = asset;
                return asset as T;
            }
            return null;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Lifecycle.Call(so, "Awake");
            Lifecycle.Call(so, "OnEnable");
            return so;
        }
    }
}
