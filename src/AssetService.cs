/*
 * Loads pizza components and their icons for the app from an in-memory cache first, then from
 * asset bundles and PNG files stored under the persistent data path, and falls back to default
 * pieces when nothing can be loaded. Codes are lowercased on entry, so the caches and file names
 * are keyed without regard to case. Lookups run in a fixed order: the component cache, then the
 * substitution map (a code rendered as a clone of another), then an already loaded bundle, then
 * the bundle file on disk. Every component returned from a load has its topping serving weights
 * recomputed from the app's current pizza model.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;
using System;
using System.IO;
using System.Linq;
using System.Text;
using Belremex.Common.Rest.Api;
using Promises;
using Zenject;
using Debug = UnityEngine.Debug;

public class AssetService : MonoBehaviour, IPizzaComponentService
{
    [Inject] private PizzaChefApp app;

    [SerializeField] private bool forceLocalAssets;
	[SerializeField] private PizzaComponent defaultBase;
	[SerializeField] private PizzaComponent defaultSauce;
	[SerializeField] private PizzaComponent defaultTopping;
    [SerializeField] private Texture2D defaultIcon;

    public const string ICON_EXTENSION = ".png";
    public const string POST_BAKE_EXTENSION = ".postbake";
    /// <summary>
    /// Loaded bundles keyed by lowercased component code; they are unloaded in OnDestroy or by
    /// UnloadPizzaComponent.
    /// </summary>
    private readonly Dictionary<string, AssetBundle> assetCache = new Dictionary<string, AssetBundle>();
	private readonly Dictionary<string, PizzaComponent> componentCache = new Dictionary<string, PizzaComponent>();
    private readonly Dictionary<string, Texture2D> iconCache = new Dictionary<string, Texture2D>();
    /// <summary>
    /// Keyed by icon file name (for example "cheese.png"), not by bare code.
    /// </summary>
    private readonly Dictionary<string, bool> postbakeLookup = new Dictionary<string, bool>();

    /// <summary>
    /// Maps a requested code to the code whose component is cloned in its place; lookups use
    /// lowercased codes, so keys only match when they are lowercase.
    /// </summary>
    private readonly Dictionary<string, string> substitutions = new Dictionary<string, string>();

    public bool ForceLocalAssets
    {
        get { return false; }
    }

    private string assetBundlePath = String.Empty;

    /// <summary>
    /// Built on first read, since Application.persistentDataPath is resolved at run time; the same
    /// applies to IconPath.
    /// </summary>
    private string AssetBundlePath
    {
        get
        {
            if (String.IsNullOrEmpty(this.assetBundlePath))
            {
                this.assetBundlePath = Application.persistentDataPath + Path.DirectorySeparatorChar + "AssetBundles";
            }

            return this.assetBundlePath;
        }
    }

    private string iconPath = String.Empty;

    private string IconPath
    {
        get
        {
            if (String.IsNullOrEmpty(this.iconPath))
            {
                this.iconPath = Application.persistentDataPath + Path.DirectorySeparatorChar + "Icons";
            }

            return this.iconPath;
        }
    }

    /// <summary>
    /// Unload(true) also destroys objects loaded from each bundle, so components still held in
    /// componentCache become destroyed references once this runs.
    /// </summary>
    private void OnDestroy()
    {
        foreach (KeyValuePair<string, AssetBundle> pair in this.assetCache)
        {
            pair.Value.Unload(true);
        }

        this.assetCache.Clear();
    }

    /// <summary>
    /// "Olive" and "olive.png" both map to IconPath/olive.png, so callers may pass either a code or
    /// an icon name.
    /// </summary>
    private string GetIconCachePath(string componentCode)
    {
        return componentCode.EndsWith(ICON_EXTENSION) ?
            (IconPath + Path.DirectorySeparatorChar + componentCode.ToLower()) :
            (IconPath + Path.DirectorySeparatorChar + componentCode.ToLower() + ICON_EXTENSION);
    }

    private string GetAssetBundleCachePath(string componentCode)
    {
        return (AssetBundlePath + Path.DirectorySeparatorChar + componentCode.ToLower());
    }

    public bool HasIconCache(string componentCode)
    {
        var cachePath = GetIconCachePath(componentCode);
        return File.Exists(cachePath);
    }

    /// <summary>
    /// "Cheese" becomes "cheese.png", the key written by SaveIconToCache and FlagAsPostBake. An
    /// icon that was never flagged reads as false, because TryGetValue leaves the default on a
    /// miss.
    /// </summary>
    public bool IsPostBake(string componentCode)
    {
        var isPostBake = false;
        var componentFilename = componentCode.ToLower();
        if (!componentFilename.EndsWith(ICON_EXTENSION)) componentFilename += ICON_EXTENSION;
        this.postbakeLookup.TryGetValue(componentFilename, out isPostBake);
        return isPostBake;
    }

    public void FlagAsPostBake(string iconName)
    {
        // Stored under the icon file's name, the form IsPostBake looks up.
        this.postbakeLookup[Path.GetFileName(GetIconCachePath(iconName))] = true;
    }

    public bool HasAssetBundleCache(string componentCode)
    {
        var cachePath = GetAssetBundleCachePath(componentCode);
        return File.Exists(cachePath);
    }

    [ContextMenu("Clear icon cache")]
    private void ClearIconCache()
    {
        // Directory.GetFiles throws if the folder has not been created yet, which happens only on
        // the first save.
        this.ClearFiles(Directory.GetFiles(this.IconPath));
    }

    [ContextMenu("Clear asset bundle cache")]
    private void ClearAssetBundleCache()
    {
        this.ClearFiles(Directory.GetFiles(this.AssetBundlePath));
    }

    [ContextMenu("Clear All")]
    private void ClearAll()
    {
        this.ClearIconCache();
		this.ClearAssetBundleCache();
    }

    public DateTime GetIconCachedTime(string componentCode)
    {
        var cachePath = GetIconCachePath(componentCode);
        // Reads the creation time set in the save methods, so the value shows when this copy was
        // saved.
        return File.GetCreationTime(cachePath).ToUniversalTime();
    }

    public DateTime GetAssetBundleCachedTime(string componentCode)
    {
        var cachePath = GetAssetBundleCachePath(componentCode);
        return File.GetCreationTime(cachePath).ToUniversalTime();
    }

    public void SaveIconToCache(string componentCode, Texture2D iconTexture, bool isPostBakeIcon)
    {
        var cachePath = GetIconCachePath(componentCode);
        // The flag is stored under the icon file's name (lowercased, ".png" appended), the form
        // IsPostBake looks up.
        this.postbakeLookup[Path.GetFileName(cachePath)] = isPostBakeIcon;
		// Creates the icon folder on the first save; it does nothing when the folder already
		// exists.
		Directory.CreateDirectory(Path.GetDirectoryName(cachePath));
		File.WriteAllBytes(cachePath, iconTexture.EncodeToPNG());
        // Overwriting an existing file can keep its old creation time, so the time is set here to
        // mark this save.
        File.SetCreationTime(cachePath, DateTime.Now.ToUniversalTime());
    }

    public void SaveAssetBundleToCache(string componentCode, byte[] bundleBytes)
    {
        string cachePath = GetAssetBundleCachePath(componentCode);
        Directory.CreateDirectory(Path.GetDirectoryName(cachePath));
        File.WriteAllBytes(cachePath, bundleBytes);
        File.SetCreationTime(cachePath, DateTime.Now.ToUniversalTime());
    }

    /// <summary>
    /// Deletes each given path in turn; the text gathered in the builder is not written anywhere.
    /// </summary>
    private void ClearFiles(string[] files)
    {
        StringBuilder log = new StringBuilder();
        log.Append("Clearing ");
        log.Append(files.Length);
        log.Append(" files from cache...");
        log.Append(Environment.NewLine);

        foreach (string file in files) {
            log.Append("Deleting: " + file);
            log.Append(Environment.NewLine);
            File.Delete(file);
        }

        log.Append(Environment.NewLine);
    }

    private Texture2D LoadCachedIconTexture(string componentCode)
    {
        var cachePath = GetIconCachePath(componentCode);
        if (!File.Exists(cachePath)) return null;
        // The 2x2 size is only a placeholder; LoadImage resizes the texture to the PNG's real
        // dimensions.
        var iconTexture = new Texture2D(2, 2);
        iconTexture.LoadImage(File.ReadAllBytes(cachePath));
        return iconTexture;
    }

    private AssetBundle LoadCachedAssetBundle(string componentCode)
    {
        var cachePath = GetAssetBundleCachePath(componentCode);
        return File.Exists(cachePath) ? AssetBundle.LoadFromFile(cachePath) : null;
    }

    /// <summary>
    /// Resolves with a bundle from assetCache when one is there; otherwise it starts an async load
    /// of the file. Any exception raised before the load starts, including the missing-file case,
    /// reaches the catch block and becomes a rejection rather than escaping to the caller.
    /// </summary>
    private IPromise<AssetBundle> LoadCachedAssetBundleAsync(string componentCode)
    {
        componentCode = componentCode.ToLower();
        var promise = Promise<AssetBundle>.Create();

        try
        {
            AssetBundle assetBundle = null; 
            
            if (this.assetCache.TryGetValue(componentCode, out assetBundle))
            {
                promise.Resolve(assetBundle);
                return promise;
            }

            var path = GetAssetBundleCachePath(componentCode);

            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Could not find the asset bundle at " + path, path);
            }

            var createRequest = AssetBundle.LoadFromFileAsync(path);
            createRequest.Done(r => 
            {
                if (r.assetBundle == null)
                {
                    promise.Reject(new ApplicationException("Unable to load asset bundle at " + path));
                    return;
                }

                // A bundle is cached only once its load has succeeded, so a failed load can be
                // tried again on a later call.
                this.assetCache.Add(componentCode, r.assetBundle);
                promise.Resolve(r.assetBundle);
            });
        }
        catch (Exception e)
        {
            promise.Reject(e);
        }
        
        return promise;
    }

    /// <summary>
    /// The async counterpart of LoadPizzaComponent, and it follows the same lookup order. A failed
    /// bundle load resolves with the default piece of defaultType instead of rejecting. A bundle
    /// that loads but holds no asset of that name rejects with NullReferenceException.
    /// </summary>
    public IPromise<PizzaComponent> LoadPizzaComponentAsync(string componentCode, ComponentType defaultType = ComponentType.ToppingFixed)
    {
        componentCode = componentCode.ToLower();
        var promise = Promise<PizzaComponent>.Create();

        try
        {
            PizzaComponent component = null;

            if (this.componentCache.TryGetValue(componentCode, out component))
            {
                promise.Resolve(this.InitComponentWeights(component));
                return promise;
            }

            string sub;

            // The source component is loaded under its own code, then cloned and cached under the
            // requested code, so the two never share one cache entry or one object.
            if (this.substitutions.TryGetValue(componentCode, out sub))
            {
                this.LoadPizzaComponentAsync(sub, defaultType)
                .Catch(ex => 
                {
                    Debug.LogException(ex);
                    promise.Resolve(this.GetDefaultPizzaComponent(defaultType, componentCode));
                })
                .Done(src =>
                {
                    component = src.CloneAs(componentCode);
                    this.componentCache.Add(componentCode, component);
                    promise.Resolve(this.InitComponentWeights(component));
                });

                return promise;
            }

            AssetBundle assetBundle;

            // When the bundle is already cached, the component is loaded from it alone. A load of
            // the same code that is still running may cache the component first.
            if (this.assetCache.TryGetValue(componentCode, out assetBundle))
            {
                var assetRequest = assetBundle.LoadAssetAsync<PizzaComponent>(componentCode);
                assetRequest.Done(r =>
                {
                    component = r.asset as PizzaComponent;

                    if (component == null)
                    {
                        promise.Reject(new NullReferenceException("Component " + componentCode + " is null"));
                        return;
                    }

                    component.ComponentCode = componentCode;
                    // Assignment by index rather than Add, so an entry written meanwhile by
                    // another load of this code is replaced instead of raising a duplicate-key
                    // error.
                    this.componentCache[componentCode] = component;
                    promise.Resolve(this.InitComponentWeights(component));
                });

                return promise;
            }

            this.LoadCachedAssetBundleAsync(componentCode)
            .Catch(ex => 
            {
                Debug.LogException(ex);
                promise.Resolve(this.GetDefaultPizzaComponent(defaultType, componentCode));
            })
            .Done(a =>
            {
                // Runs only after LoadCachedAssetBundleAsync has added the bundle to assetCache,
                // so a later call for this code takes the cached-bundle branch above.
                a.LoadAssetAsync<PizzaComponent>(componentCode)
                .Done(r => 
                {
                    component = r.asset as PizzaComponent;

                    if (component == null)
                    {
                        promise.Reject(new NullReferenceException("Component " + componentCode + " is null"));
                        return;
                    }

                    component.ComponentCode = componentCode;
                    this.componentCache.Add(componentCode, component);
                    promise.Resolve(this.InitComponentWeights(component));
                });
            });
        }
        catch (Exception e)
        {
            promise.Reject(e);
        }

        return promise;
    }
    
	/// <summary>
	/// A miss on disk returns defaultIcon without caching it, so the file is looked for again on
	/// the next call; textures that load are kept in iconCache.
	/// </summary>
	public Texture2D LoadIconTexture(string componentCode)
    {
        componentCode = componentCode.ToLower();
        Texture2D texture = null;

        if (this.iconCache.TryGetValue(componentCode, out texture))
        {
            return texture;
        }

        texture = LoadCachedIconTexture(componentCode);

        if (texture == null)
        {
            return this.defaultIcon; 
        }
        else
        {
            this.iconCache.Add(componentCode, texture);
        }

        return texture;
    }

    /// <summary>
    /// Synchronous load in the same order as the async version. Every failure that has a defined
    /// fallback returns the default piece of defaultType rather than throwing.
    /// </summary>
    public PizzaComponent LoadPizzaComponent(string componentCode, ComponentType defaultType = ComponentType.ToppingFixed)
    {
        componentCode = componentCode.ToLower();
		PizzaComponent component = null;

        if (this.componentCache.TryGetValue(componentCode, out component))
        {
            return this.InitComponentWeights(component);
        }

        string sub;

        // The source is loaded with the caller's default type, so a failed substitution falls
        // back to the default piece of that type.
        if (this.substitutions.TryGetValue(componentCode, out sub))
        {
            // A failed load of the source still returns a default piece, which is then cloned
            // under the requested code and cached as if it had loaded.
            var src = this.LoadPizzaComponent(sub, defaultType);
            component = src.CloneAs(componentCode);
            this.componentCache.Add(componentCode, component);
            return this.InitComponentWeights(component);
        }

        AssetBundle assetBundle;

        if (this.assetCache.TryGetValue(componentCode, out assetBundle))
        {
            component = assetBundle.LoadAsset<PizzaComponent>(componentCode);
            if (component == null) return this.GetDefaultPizzaComponent(defaultType, componentCode);
            this.componentCache.Add(componentCode, component);
            return this.InitComponentWeights(component);
        }

        assetBundle = this.LoadCachedAssetBundle(componentCode);

        if (assetBundle == null)
        {
            return this.GetDefaultPizzaComponent(defaultType, componentCode); 
        }
        else
        {
            // A bundle read from disk is searched for components of any name and the first one is
            // taken, while the cached-bundle branch above loads by the code's name.
            var components = assetBundle.LoadAllAssets<PizzaComponent>();

            if (components.Length > 0)
            {
                component = components[0];
                component.ComponentCode = componentCode;
                this.componentCache.Add(componentCode, component);
                // The bundle is cached only when it yields a component; otherwise it stays loaded
                // without being tracked in assetCache.
                this.assetCache.Add(componentCode, assetBundle);
                return this.InitComponentWeights(component);
            }
        }

        return null;
    }

    /// <summary>
    /// Unload(false) frees the bundle but leaves objects already loaded from it alive. Removing the
    /// component from componentCache makes the next load read it again.
    /// </summary>
    public void UnloadPizzaComponent(string componentCode)
    {
        componentCode = componentCode.ToLower();
        this.componentCache.Remove(componentCode);
        AssetBundle bundle;

        if (this.assetCache.TryGetValue(componentCode, out bundle))
        {
            bundle.Unload(false);
        }

        this.assetCache.Remove(componentCode);
    }

    /// <summary>
    /// Changes the component in place on every load, so its weights always follow the model's
    /// current toppings. Only toppings are adjusted, and only when the default product has sizes.
    /// </summary>
    private PizzaComponent InitComponentWeights(PizzaComponent component)
    {
        string componentCode = component.ComponentCode;
        PizzaModel model = this.app.PizzaModel;

        if (model.GetComponentType(componentCode) != PizzaModel.Type.Topping)
        {
            return component;
        }
        
        if (model.DefaultProduct == null || !model.DefaultProduct.HasSizes())
        {
            return component;
        }

        //default to sizes for now, since this code is crappy anyway
        Serving defaultServing = model.DefaultProduct.Sizes[0].Toppings.Components.Where(x => x.ComponentCode.Equals(componentCode, StringComparison.InvariantCultureIgnoreCase))
            .Select(x => x.Serving)
            .FirstOrDefault();

        if (defaultServing == null)
        {
            // This fallback reads ServingWeights[0], which an earlier call may already have
            // overwritten with a current serving weight.
            defaultServing = new Serving {Type = ServingType.Grams, Quantity = (int) component.ServingWeights[0]};
        }

        Serving currentServing = model.Toppings.Components
            .Where(x => x.ComponentCode.Equals(componentCode, StringComparison.InvariantCultureIgnoreCase))
            .Select(x => x.Serving)
            .FirstOrDefault() ?? defaultServing;

        // Item servings are converted to grams. For example, a default of 2 items at WeightPerItem
        // 10 gives 20 g.
        var defaultGramWeight = defaultServing.Type == ServingType.Grams ? defaultServing.Quantity : defaultServing.Quantity*component.WeightPerItem;

        // For example, with a current serving of 3 items at 10 g each and a default of 20 g, the
        // weights become 30, 50 and 70: the current amount, then one and two default portions
        // added to it.
        component.ServingWeights[0] = currentServing.Type == ServingType.Grams ? currentServing.Quantity : currentServing.Quantity*component.WeightPerItem;

        component.ServingWeights[1] = component.ServingWeights[0] + (defaultGramWeight*1);

        component.ServingWeights[2] = component.ServingWeights[0] + (defaultGramWeight*2);

        return component;
    }

    /// <summary>
    /// Instantiate makes a copy, so setting ComponentCode never changes the serialized default
    /// asset. Any type other than Base or Sauce, ToppingFixed included, gets the topping default.
    /// </summary>
    private PizzaComponent GetDefaultPizzaComponent(ComponentType type, string componentCode)
    {
        switch (type)
        {
            case ComponentType.Base:
                var baseComponent = Instantiate<PizzaComponent>(this.defaultBase);
                baseComponent.ComponentCode = componentCode;
                return baseComponent;
            case ComponentType.Sauce:
                var sauceComponent = Instantiate<PizzaComponent>(this.defaultSauce);
                sauceComponent.ComponentCode = componentCode;
                return sauceComponent;
            default:
                var toppingComponent = Instantiate<PizzaComponent>(this.defaultTopping);
                toppingComponent.ComponentCode = componentCode;
                return toppingComponent;            
        }
    }

    public PizzaComponent GetPizzaComponent(string name)
	{
		return this.LoadPizzaComponent(name);
	}

	public IPromise<PizzaComponent> GetPizzaComponentAsync(string name)
	{
        return this.LoadPizzaComponentAsync(name);
	}

    /// <summary>
    /// Replaces the whole map rather than merging into it; a source dictionary cannot contain
    /// duplicate keys, so Add cannot collide here.
    /// </summary>
    public void SetSubstitutions(Dictionary<string, string> subs)
    {
        this.substitutions.Clear();
        foreach (KeyValuePair<string, string> sub in subs)
        {
            this.substitutions.Add(sub.Key, sub.Value);
        }
    }

    /// <summary>
    /// Because of the Conditional attribute, calls to these helpers are compiled away unless
    /// DEBUG_ASSET_SERVICE is defined.
    /// </summary>
    [Conditional("DEBUG_ASSET_SERVICE")]
    private void Log(string message)
    {
        Debug.Log(message);
    }

    [Conditional("DEBUG_ASSET_SERVICE")]
    private void LogWarning(string message)
    {
        Debug.LogWarning(message);
    }

    [Conditional("DEBUG_ASSET_SERVICE")]
    private void LogError(string message)
    {
        Debug.LogError(message);
    }
}
