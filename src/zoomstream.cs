/*
 * Wires a button to toggle fullscreen through the first FullScreenToggleDebug found in the scene.
 * It logs a message instead when none exists.
 */
using UnityEngine;
using Tangle.App.Unity;
using UnityEngine.UI;

public class zoomstream : MonoBehaviour
{
    public Button ZoomStreamScreen;
    public FullScreenToggleDebug FSTD;

    void Start()
    {
        // This replaces any reference assigned in the inspector, and can set it to null when
        // nothing is found.
        FSTD = FindAnyObjectByType<FullScreenToggleDebug>();
        
        if (ZoomStreamScreen != null)
            {
                ZoomStreamScreen.onClick.AddListener(OnZoomScreenButtonClicked);
            }
    }

    private void OnZoomScreenButtonClicked()
    {
        if (FSTD != null)
        {
            FSTD.ToggleFullScreen();
        }
        else
        {
            Debug.Log("FullScreenToggleDebug is not assigned or found!");
        }
    }
}
