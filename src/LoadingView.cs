using TMPro;
using UnityEngine;
using Zenject;

/// <summary>
/// First on the screen stack: shows the asset download's progress, and once the assets are loaded
/// leaves for the 3D view and the HUD.
/// </summary>
public sealed class LoadingView : View
{
    [Inject] private AzureStroageService storageService;
    [Inject] private Screens screens;
    [Inject] private HudView hudView;
    [Inject] private NonARPizzaDisplayController nonArPizzaDisplayController;

    [SerializeField] private TMP_Text progressText;

    /// <summary>
    /// Subscribed at injection, before the download starts, since the service hands its
    /// OnAssetsLoaded handlers over when the download begins.
    /// </summary>
    [Inject]
    private void OnPostInject()
    {
        storageService.OnAssetLoadProgress += OnProgress;
        storageService.OnAssetsLoaded += OnAssetsLoaded;
    }

    private void OnProgress(float progress)
    {
        progressText.SetText(Mathf.RoundToInt(progress * 100f) + "%");
    }

    private void OnAssetsLoaded()
    {
        OnProgress(1f);
        nonArPizzaDisplayController.ShowView();
        // The HUD is brought in directly, so it is never on the screen stack.
        screens.Pop().Done(() => hudView.TransitionIn());
    }
}
