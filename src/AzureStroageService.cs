/*
 * Downloads remote content for the loaded pizza order from Azure blob containers and reports
 * progress, errors and completion. Once the app delivers the pizza model, it lists the icon and
 * asset-bundle containers. It then runs two separate chains that pop one component code at a time
 * from their stacks and fetch the item only when the cache lacks it or the remote copy is newer.
 * Substitutions always load, and product weights load only when the model lacks them. Completion
 * is polled through IsDone. Errors raised through OnAssetLoadError are routed to a retry/cancel
 * dialog.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Azure.StorageServices;
using Promises;
using RESTClient;
using DG.Tweening;
using Zenject;
using Belremex.Common.Rest.Api;
using Newtonsoft.Json;

public class AzureStroageService : MonoBehaviour 
{
    [Inject] private PizzaChefApp   app;
    [Inject] private AssetService   assetService;
    [Inject] private DialogView     dialogView;

    private StorageServiceClient    client;
    private BlobServiceAsync        blobService;

    [Header("Azure Storage Service")]
    [SerializeField] private StorageServiceCredentials developmentCredentials;
    [SerializeField] private StorageServiceCredentials productionCredentials;
    [SerializeField] private string iconContainer;
    [SerializeField] private string productWeightsContainer;
    
    [SerializeField] private string iosContainer;
    [SerializeField] private string androidContainer;

    private Stack<string> assetBundlesToLoad;
    private Stack<string> iconsToLoad;

    public event Action OnAssetsLoaded;
    public event Action<Exception> OnAssetLoadError;
    public event Action<float> OnAssetLoadProgress;

    /// <summary>
    /// Blob name to last-modified time in UTC, filled from the container listing. It stays null
    /// until that listing succeeds, so the totals below read 0 until then.
    /// </summary>
    private Dictionary<string, DateTime> remoteModifiedAssetTimes;
    private Dictionary<string, DateTime> remoteModifiedIconTimes;

    private bool                    weightsLoaded;
    private bool                    weightsRequired;
    private bool                    iconsDownloaded;
    private bool                    assetBundlesDownloaded;

    /// <summary>
    /// The totals count the blobs listed in the remote containers, and the loaded counts subtract
    /// the items still on each stack from those totals; Clamp01 keeps the ratio within 0..1.
    /// </summary>
    public float Progress => Mathf.Clamp01((float) ItemsLoaded / TotalItems);
    public int TotalItems => TotalAssets + TotalIcons;
    public int TotalAssets => remoteModifiedAssetTimes == null ? 0 : remoteModifiedAssetTimes.Count;
    public int TotalIcons => remoteModifiedIconTimes == null ? 0 : remoteModifiedIconTimes.Count;
    public int AssetsLoaded => assetBundlesToLoad == null ? 0 : TotalAssets - assetBundlesToLoad.Count;
    public int IconsLoaded => iconsToLoad == null ? 0 : TotalIcons - iconsToLoad.Count;
    private int ItemsLoaded => AssetsLoaded + IconsLoaded;
    private bool WeightsLoaded => !weightsRequired || weightsLoaded;

    private const string PATH_SEPERATOR = "/";
    private const string SUBSTITUTION_EXT = ".subs.json";
    private const string PRODUCT_WEIGHTS_EXT = ".json";
    private const string DEFAULT_PRODUCT_WEIGHTS_EXT = ".default.json"; 

    /// <summary>
    /// Android and iPhone get their own containers, and every other platform, the Editor included,
    /// falls back to the Android container.
    /// </summary>
    public string AssetContainer
    {
        get
        {
            switch(Application.platform)
            {
                case RuntimePlatform.Android:
                    return androidContainer;
                case RuntimePlatform.IPhonePlayer:
                    return iosContainer;
                default:
                    return androidContainer;
            }
        }
    }

    /// <summary>
    /// Requires both download chains to have reached their empty stack, so the last download has
    /// finished, and an error that stops a chain leaves IsDone false and OnAssetsLoaded is never
    /// raised.
    /// </summary>
    public bool IsDone => WeightsLoaded && assetBundlesDownloaded && iconsDownloaded;

    /// <summary>
    /// OnError is hooked to OnAssetLoadError here, so every error raised by the download chains
    /// reaches the dialog.
    /// </summary>
    private void Start()
    {
        OnAssetLoadError += OnError;
        app.OnData(OnDataLoaded);
    }

    /// <summary>
    /// Logs the exception and shows a dialog where Retry reloads the bootstrap scene and Cancel
    /// hands the message to app.OnError. Only the ButtonA and Cancel options are enabled.
    /// </summary>
    private void OnError(Exception exception)
    {
        Debug.LogException(exception);
        dialogView.ConfigureAndShowDialog("Could not download",
            "Please check your internet connection and try again.", 
            "Retry", string.Empty, "Cancel",
            () => UnityEngine.SceneManagement.SceneManager.LoadScene(Scenes.BootstrapId),
            onB: null,
            onC: () => app.OnError(exception.Message),
            onCoverBackground: null,
            options: DialogView.Options.ButtonA | DialogView.Options.ButtonCancel);
    }

    private void OnDataLoaded(PizzaModel pizzaModel)
    {
        // Only the production credentials are read, and developmentCredentials is never consulted
        // here.
        StorageServiceCredentials credentials = productionCredentials;

        // Weights are fetched only when the model has no topping weights of its own; otherwise
        // WeightsLoaded is treated as already satisfied.
        weightsRequired = !pizzaModel.HasToppingWeights;

        // With no storage account no client can be built, so the method reports the error and
        // returns before any stack is created or any download starts.
        if (credentials == null || string.IsNullOrEmpty(credentials.StorageAccount))
        {
            InvalidProgramException exception = new InvalidProgramException("Storage account is required \n Enter storage account in Unity Editor.");
            OnError(exception);
            return;
        }

        client = StorageServiceClient.Create(credentials.StorageAccount, null, "2017-04-17");
        blobService = new BlobServiceAsync(client.GetBlobService());

        IEnumerable<ComponentServing> baseComponents = 
            pizzaModel.Crusts.Components
            .Concat(pizzaModel.Sauces.Components)
            .Concat(pizzaModel.Toppings.Components);
            
        // The constructor pushes codes in sequence order, so Pop returns the last topping first
        // and the first crust last. Codes are lowercased to match the lowercase blob names used
        // for lookups.
        assetBundlesToLoad = new Stack<string>(baseComponents.Select(x => x.ComponentCode.ToLower()));
        iconsToLoad = new Stack<string>(baseComponents.Select(x => x.ComponentCode.ToLower()));

        // Substitutions are not part of IsDone, so OnAssetsLoaded can fire before they arrive.
        DownloadAssetSubstitutions();

        // A rejected listing is reported here, while a listing that returns an error response is
        // handled inside DownloadIcons. The chain cannot start before the listing, because it
        // reads the modified-time map.
        blobService.ListBlobs(iconContainer)
            .Catch(ex =>
            {
                Debug.LogException(ex);
                OnAssetLoadError.SafeInvoke(ex);
            })
            .Done(DownloadIcons);

        blobService.ListBlobs(AssetContainer)
            .Catch(ex => 
            {
                Debug.LogException(ex);
                OnAssetLoadError.SafeInvoke(ex);
            })
            .Done(DownloadAssetBundles);

        if(weightsRequired)
            DownloadWeights();

        // Polls IsDone and raises OnAssetsLoaded once both chains have emptied their stacks and
        // any required weights have merged.
        this.WaitUntil(() => IsDone, OnAssetsLoaded);
    }

    /// <summary>
    /// Runs two requests in sequence: the country file, then the default file. The default entry is
    /// appended as the last list element before merging. An error response in either request leaves
    /// weightsLoaded false.
    /// </summary>
    private void DownloadWeights()
    {
        blobService.GetTextBlob(GetRemoteProductWeightsPath())
            .Done(productWeightsRequest => 
            {
                if(productWeightsRequest.IsError)
                {
                    ApplicationException exception = new ApplicationException(productWeightsRequest.ErrorMessage);
                    Debug.LogException(exception);
                    OnAssetLoadError.SafeInvoke(exception);
                    return;
                }

                List<ProductDetails> productWeights = JsonConvert.DeserializeObject<List<ProductDetails>>(productWeightsRequest.Content);
                
                blobService.GetTextBlob(GetDefaultRemoteWeightsPath())
                    .Done(defaultWeightsRequest => 
                    {
                        if(defaultWeightsRequest.IsError)
                        {
                            ApplicationException exception = new ApplicationException(defaultWeightsRequest.ErrorMessage);
                            Debug.LogException(exception);
                            OnAssetLoadError.SafeInvoke(exception);
                            return;
                        }

                        productWeights.Add(JsonConvert.DeserializeObject<ProductDetails>(defaultWeightsRequest.Content));

                        app.PizzaModel.MergeRemoteWeightData(productWeights);
                        weightsLoaded = true;
                    });
            });
    }

    /// <summary>
    /// Fetches the country-specific substitution map (a JSON object of string pairs) from the asset
    /// container and hands it to the asset service.
    /// </summary>
    private void DownloadAssetSubstitutions()
    {
        blobService.GetTextBlob(GetRemoteAssetSubstitutionPath())
            .Done(productSubstitutionRequest => 
            {   
                if(productSubstitutionRequest.IsError)
                {
                    ApplicationException exception = new ApplicationException(productSubstitutionRequest.ErrorMessage);
                    Debug.LogException(exception);
                    OnAssetLoadError.SafeInvoke(exception);
                    return;
                }

                Dictionary<string, string> response = JsonConvert.DeserializeObject<Dictionary<string, string>>(productSubstitutionRequest.Content);
                assetService.SetSubstitutions(response);
            });
    }

    private void DownloadIcons(IRestResponse<BlobResults> result) 
    {
        if (result.IsError)
        {
            ApplicationException exception = new ApplicationException(result.ErrorMessage);
            Debug.LogException(exception);
            OnAssetLoadError.SafeInvoke(exception);
            return;
        }

        // DateTime.Parse reads the listing's LastModified text, and ToUniversalTime lets it be
        // compared against the cache times.
        remoteModifiedIconTimes = result.Data.Blobs.ToDictionary(blob => blob.Name, blob => DateTime.Parse(blob.Properties.LastModified).ToUniversalTime());
        DownloadNextIcon();
    }

    /// <summary>
    /// Returns true only when the post-bake variant of the name is in the remote listing. The
    /// extension is appended unless the name already ends with it.
    /// </summary>
    private bool IsPostbakeIconName(string name)
    {
        if (!name.EndsWith(AssetService.POST_BAKE_EXTENSION))
            name += AssetService.POST_BAKE_EXTENSION;

        return remoteModifiedIconTimes.ContainsKey(name);
    }

    private bool HasRemoteIcon(string name)
    {
        return remoteModifiedIconTimes.ContainsKey(name) || remoteModifiedIconTimes.ContainsKey(name + AssetService.POST_BAKE_EXTENSION);
    }

    /// <summary>
    /// Prefers the plain name over the post-bake variant. If neither is listed, it logs an error
    /// and returns the input unchanged.
    /// </summary>
    private string GetRemoteIconName(string name)
    {
        if(remoteModifiedIconTimes.ContainsKey(name))
            return name;
        else if(remoteModifiedIconTimes.ContainsKey(name + AssetService.POST_BAKE_EXTENSION))
            return name + AssetService.POST_BAKE_EXTENSION;
        else
        {
            Debug.LogError("Unable to verify icon name: " + name);
            return name;
        }
    }

    /// <summary>
    /// Each call handles one popped icon, and the next call is made from the completion callback,
    /// so only one download is in flight at a time. Reaching an empty stack is the only place
    /// iconsDownloaded is set.
    /// </summary>
    private void DownloadNextIcon()
    {
         if (iconsToLoad.Count <= 0)
         {
            iconsDownloaded = true;
            return;
         }

        // Progress is raised before the pop, so it reflects items finished so far.
        OnAssetLoadProgress.SafeInvoke(Progress);

        string iconName = iconsToLoad.Pop().ToLower() + AssetService.ICON_EXTENSION;

        bool isPostBake = IsPostbakeIconName(iconName);

        bool hasCachedIcon = assetService.HasIconCache(iconName);
        bool hasRemoteIcon = HasRemoteIcon(iconName);
        // The time lookup uses the post-bake key when that variant exists, because the post-bake
        // name is then the key in the listing.
        string remoteModifiedKey = isPostBake ? iconName + AssetService.POST_BAKE_EXTENSION : iconName;

        Log("Downloading Next Icon");
        Log("Check icon - " + iconName);

        Log("HasCachedIcon: " + hasCachedIcon);
        Log("HasRemoteIcon: " + hasRemoteIcon);
        Log("isPostBake: " + isPostBake);

        if (!hasCachedIcon && hasRemoteIcon)
        {
            // A failed download is only logged and the chain moves on, so one missing icon does
            // not stop the rest or raise OnAssetLoadError.
            blobService.GetImageBlob(GetRemoteIconPath(iconName))
                .Catch(ex =>
                {
                    Debug.LogException(ex);
                    DownloadNextIcon();
                })
                .Done(response => IconTextureDownloadHandler(response, iconName));
        }
        else if(!hasCachedIcon && !hasRemoteIcon)
        {
            DownloadNextIcon();
            return;
        }
        else if(hasCachedIcon && !hasRemoteIcon)
        {
            DownloadNextIcon();
            return;
        }
        else if(remoteModifiedIconTimes[remoteModifiedKey] > assetService.GetIconCachedTime(iconName))
        {
            blobService.GetImageBlob(GetRemoteIconPath(iconName))
                .Catch(ex =>
                {
                    Debug.LogException(ex);
                    DownloadNextIcon();
                })
                .Done(response => IconTextureDownloadHandler(response, iconName));
        }
        else
        {
            // An up-to-date cached icon whose remote copy is post-bake is still flagged, so the
            // asset service knows it is the post-bake variant without downloading it.
            if(isPostBake)
            {
                assetService.FlagAsPostBake(iconName);
            }
            DownloadNextIcon();
        }
    }

    private void DownloadAssetBundles(IRestResponse<BlobResults> result) 
    {
        if (result.IsError)
        {
            ApplicationException exception = new ApplicationException(result.ErrorMessage);
            Debug.LogException(exception);
            OnAssetLoadError.SafeInvoke(exception);
            return;
        }

        remoteModifiedAssetTimes = result.Data.Blobs.ToDictionary(blob => blob.Name, blob => DateTime.Parse(blob.Properties.LastModified).ToUniversalTime());
        DownloadNextAssetBundle();
    }

    /// <summary>
    /// Mirrors the icon chain for bundles, but looks up the bare lowercased code with no extension
    /// or post-bake variant. The code must equal the blob name exactly.
    /// </summary>
    private void DownloadNextAssetBundle()
    {
        if (assetBundlesToLoad.Count <= 0)
        {
            assetBundlesDownloaded = true;
            return;
        }

        OnAssetLoadProgress.SafeInvoke(Progress);

        string bundleName = assetBundlesToLoad.Pop();

        bool hasCachedBundle = assetService.HasAssetBundleCache(bundleName);
        bool hasRemoteBundle = remoteModifiedAssetTimes.ContainsKey(bundleName);

        if (!hasCachedBundle && hasRemoteBundle)
        {
            blobService.GetBlob(GetRemoteBundlePath(bundleName))
                .Catch(ex =>
                {
                    Debug.LogException(ex);
                    DownloadNextAssetBundle();
                })
                .Done(response => AssetBundleDownloadHandler(response, bundleName));
        }
        else if(!hasCachedBundle && !hasRemoteBundle)
        {
            DownloadNextAssetBundle();
            return;
        }
        else if(hasCachedBundle && !hasRemoteBundle)
        {
            DownloadNextAssetBundle();
            return;
        }
        else if(remoteModifiedAssetTimes[bundleName] > assetService.GetAssetBundleCachedTime(bundleName))
        {
            blobService.GetBlob(GetRemoteBundlePath(bundleName))
                .Catch(ex =>
                {
                    Debug.LogException(ex);
                    DownloadNextAssetBundle();
                })
                .Done(response => AssetBundleDownloadHandler(response, bundleName));
        }
        else
        {
            DownloadNextAssetBundle();
        }
    }

    /// <summary>
    /// Both outcomes call DownloadNextIcon, which keeps the chain moving. On success the post-bake
    /// flag is recomputed from the listing for the save.
    /// </summary>
    private void IconTextureDownloadHandler(IRestResponse<Texture2D> response, string iconName)
    {
        if (response.IsError)
        {
            Debug.LogError(string.Format("{0} [{1}] {2}", iconName, response.StatusCode, response.ErrorMessage));
            DownloadNextIcon();
            return;
        }
    
        assetService.SaveIconToCache(iconName, response.Data, IsPostbakeIconName(iconName));
        DownloadNextIcon();
    }

    private void AssetBundleDownloadHandler(IRestResponse<byte[]> response, string bundleName) 
    {
        if(response.IsError)
        {
            Debug.LogError(string.Format("{0} [{1}] {2}", bundleName, response.StatusCode, response.ErrorMessage));
            DownloadNextAssetBundle();
            return;
        }

        assetService.SaveAssetBundleToCache(bundleName, response.Data);
        DownloadNextAssetBundle();
    }

    /// <summary>
    /// Resolves the listed variant first, then lowercases it. For example, container "icons" and
    /// name "abc.png" give "icons/abc.png".
    /// </summary>
    private string GetRemoteIconPath(string iconName)
    {
        iconName = GetRemoteIconName(iconName);
        return string.Format("{0}/{1}", iconContainer, iconName.ToLower());
    }

    /// <summary>
    /// For example, AssetContainer "android" and bundle "pepperoni" give "android/pepperoni".
    /// </summary>
    private string GetRemoteBundlePath(string bundleName) 
    {
        bundleName = bundleName.ToLower();
        return string.Format("{0}/{1}", AssetContainer, bundleName);
    }

    /// <summary>
    /// Reads the country code from app.PizzaModel, so the model must be set first. For example,
    /// container "weights" and country "GB" give "weights/gb.json".
    /// </summary>
    public string GetRemoteProductWeightsPath()
    {
        return string.Format("{0}/{1}{2}", productWeightsContainer, app.PizzaModel.CountryCode.ToLower(), PRODUCT_WEIGHTS_EXT);
    }

    /// <summary>
    /// Lives in the platform asset container rather than the weights container. For example,
    /// "android" and "GB" give "android/gb.subs.json".
    /// </summary>
    public string GetRemoteAssetSubstitutionPath()
    {
        return string.Format("{0}/{1}{2}", AssetContainer, app.PizzaModel.CountryCode.ToLower(), SUBSTITUTION_EXT);
    }

    public string GetDefaultRemoteWeightsPath()
    {
        return string.Format("{0}/{1}{2}", productWeightsContainer, app.PizzaModel.CountryCode.ToLower(), DEFAULT_PRODUCT_WEIGHTS_EXT);
    }

    /// <summary>
    /// Because of the Conditional attribute, calls and their argument strings are compiled out
    /// unless DEBUG_AZURE_SERVICE is defined.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG_AZURE_SERVICE")]
    private void Log(string message)
    {
        Debug.Log(string.Concat(typeof(AzureStroageService).Name, ": ", message));
    }

    [System.Diagnostics.Conditional("DEBUG_AZURE_SERVICE")]
    private void Warn(string message)
    {
        Debug.LogWarning(string.Concat(typeof(AzureStroageService).Name, ": ", message));
    }
}
