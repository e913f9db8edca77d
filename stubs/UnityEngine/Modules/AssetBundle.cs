// Stand-in for Unity's AssetBundle and async operations: a bundle file is JSON of one asset's serialized fields,
// named after the file; object references in it load as blank placeholders. Async requests finish on the next frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's AsyncOperation, there is no progress, priority or allowSceneActivation; an
    /// engine reset drops unfinished operations without completing them, so their completed
    /// handlers never run.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        static readonly List<AsyncOperation> pending = new List<AsyncOperation>();
        Action<AsyncOperation> onCompleted;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook()
        {
            UnityStub.Engine.BeforeFrame += () =>
            {
                var due = pending.ToArray();
                pending.Clear();
                foreach (var op in due) op.Finish();
            };
            UnityStub.Engine.OnReset += () => pending.Clear();
        }

        internal AsyncOperation() { pending.Add(this); }

        public bool isDone { get; private set; }

        // A handler added after the operation finished runs at once, as in Unity.
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) Call(value);
                else onCompleted += value;
            }
            remove => onCompleted -= value;
        }

        protected virtual void Complete() { }

        void Finish()
        {
            Complete();
            isDone = true;
            var handlers = onCompleted;
            onCompleted = null;
            if (handlers != null)
                foreach (Action<AsyncOperation> handler in handlers.GetInvocationList()) Call(handler);
        }

        void Call(Action<AsyncOperation> handler)
        {
            try { handler(this); }
            catch (Exception e) { UnityStub.Engine.Report(e); }
        }
    }

    public sealed class AssetBundleCreateRequest : AsyncOperation
    {
        readonly Func<AssetBundle> load;

        internal AssetBundleCreateRequest(Func<AssetBundle> load) { this.load = load; }

        public AssetBundle assetBundle { get; private set; }

        protected override void Complete() => assetBundle = load();
    }

    public sealed class AssetBundleRequest : AsyncOperation
    {
        readonly Func<Object> load;

        internal AssetBundleRequest(Func<Object> load) { this.load = load; }

        public Object asset { get; private set; }

        protected override void Complete() => asset = load();
    }

    /// <summary>
    /// Unlike Unity's AssetBundle, there is no LoadFromMemory, LoadFromStream, GetAllAssetNames or
    /// Contains, and the one asset answers only to the file's name, matched without regard to case.
    /// </summary>
    public sealed class AssetBundle : Object
    {
        static readonly List<AssetBundle> loaded = new List<AssetBundle>();

        static AssetBundle()
        {
            UnityStub.Engine.OnReset += () => loaded.Clear();
        }

        string path;
        string assetName;
        JObject data;
        readonly Dictionary<Type, Object> assets = new Dictionary<Type, Object>();

        AssetBundle() { }

        public static AssetBundle LoadFromFile(string path)
        {
            if (loaded.Exists(b => b.path == Path.GetFullPath(path)))
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            var bundle = Open(File.ReadAllBytes(path), Path.GetFileName(path));
            if (bundle != null) bundle.path = Path.GetFullPath(path);
            return bundle;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => new AssetBundleCreateRequest(() => LoadFromFile(path));

        static AssetBundle Open(byte[] bytes, string name)
        {
            JObject json;
            try
            {
                json = JObject.Parse(System.Text.Encoding.UTF8.GetString(bytes));
            }
            catch (Exception)
            {
                Debug.LogError("Failed to decompress data for the AssetBundle '" + (name ?? "Memory") + "'.");
                return null;
            }
            var bundle = new AssetBundle { data = json, assetName = name, name = name ?? "" };
            loaded.Add(bundle);
            return bundle;
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (var bundle in loaded.ToArray()) bundle.Unload(unloadAllObjects);
        }

        // unloadAllLoadedObjects destroys the assets made from this bundle too.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (var asset in assets.Values) DestroyImmediate(asset is Component c ? c.gameObject : asset);
            assets.Clear();
            loaded.Remove(this);
            data = null;
        }

        bool Holds(string name) => assetName == null || string.Equals(name, assetName, StringComparison.OrdinalIgnoreCase);

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));

        public Object LoadAsset(string name, Type type)
        {
            if (data == null || !Holds(name)) return null;
            // Each requested type gets its own placeholder, so loading a name as GameObject and
            // then as a component gives two unrelated objects, where Unity returns parts of one
            // prefab.
            if (!assets.TryGetValue(type, out var asset) || asset == null)
                assets[type] = asset = AssetJson.Create(type, assetName ?? name, data);
            return asset;
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            // At most one asset comes back, unlike Unity, which returns every asset of type T in
            // the bundle.
            var asset = LoadAsset<T>(assetName ?? name);
            return asset != null ? new[] { asset } : new T[0];
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => new AssetBundleRequest(() => LoadAsset(name, typeof(T)));
    }

    // Turns an asset's JSON into the asset: serialized fields by name, Unity objects as blank placeholders.
    static class AssetJson
    {
        internal static Object Create(Type type, string name, JObject json)
        {
            var asset = Placeholder(type, name);
            // A GameObject placeholder reads nothing from the JSON; only other asset types get
            // their serialized fields filled.
            object target = asset is GameObject ? null : asset;
            if (target != null) Fill(target, json);
            return asset;
        }

        static Object Placeholder(Type type, string name)
        {
            Object made;
            // Missing art: a prefab placeholder is a blank object with a renderer, as a model with no mesh.
            if (type == typeof(GameObject)) made = BlankModel(name, null);
            else if (typeof(Component).IsAssignableFrom(type)) made = BlankModel(name, type);
            else if (typeof(ScriptableObject).IsAssignableFrom(type)) made = ScriptableObject.CreateInstance(type);
            else if (type == typeof(Texture) || type == typeof(Texture2D)) made = new Texture2D(2, 2);
            else if (type == typeof(Sprite)) made = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
            else if (type == typeof(Material)) made = new Material((Shader)null);
            else if (type == typeof(AudioClip)) made = AudioClip.Create(name, 0, 1, 44100, false);
            else if (!type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null) made = (Object)Activator.CreateInstance(type);
            else return null;
            made.name = name;
            return made;
        }

        static Object BlankModel(string name, Type type)
        {
            var go = UnityStub.Prefab.Create(name);
            var made = type == null ? null : go.AddComponent(type);
            if (go.GetComponent<Renderer>() == null) go.AddComponent<MeshRenderer>();
            return made ?? (Object)go;
        }

        static void Fill(object target, JObject json)
        {
            foreach (var field in Serialized.Fields(target.GetType()))
            {
                if (!Serialized.IsSerialized(field) || !json.TryGetValue(field.Name, out var token)) continue;
                field.SetValue(target, Convert(token, field.FieldType, field.Name));
            }
        }

        static object Convert(JToken token, Type type, string name)
        {
            if (token.Type == JTokenType.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            // Each reference builds a fresh placeholder named by the string, the object's name
            // entry or the field name, so two fields naming one asset get separate objects, not
            // the one shared asset Unity would give.
            if (typeof(Object).IsAssignableFrom(type))
                return Placeholder(type, token.Type == JTokenType.String ? (string)token : token is JObject o && o["name"] != null ? (string)o["name"] : name);
            var element = Serialized.ElementType(type);
            if (element != null)
            {
                var items = token is JArray array ? array : new JArray();
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                for (int i = 0; i < items.Count; i++) list.Add(Convert(items[i], element, name + " " + i));
                if (!type.IsArray) return list;
                var result = Array.CreateInstance(element, list.Count);
                list.CopyTo(result, 0);
                return result;
            }
            if (token is JObject obj && (Serialized.IsSerializableClass(type) || (type.IsValueType && !type.IsPrimitive && !type.IsEnum)))
            {
                var value = Serialized.New(type);
                if (type.IsValueType) FillStruct(value, obj);
                else Fill(value, obj);
                return value;
            }
            if (token is JValue && !type.IsPrimitive && !type.IsEnum && type != typeof(string))
            {
                // A plain number or string for a value type that converts from it (a LayerMask's bits, for one).
                foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    if (method.Name == "op_Implicit" && method.ReturnType == type && method.GetParameters()[0].ParameterType.IsPrimitive)
                        return method.Invoke(null, new[] { token.ToObject(method.GetParameters()[0].ParameterType) });
            }
            return token.ToObject(type);
        }

        // Engine value types (Vector3, Color...) take their fields by name, public or not.
        static void FillStruct(object boxed, JObject json)
        {
            foreach (var field in boxed.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (json.TryGetValue(field.Name, out var token)) field.SetValue(boxed, Convert(token, field.FieldType, field.Name));
        }
    }
}
