using UnityEngine;
using UnityEngine.UI; // Required for UI components
using static LinkLoader;
using UnityEngine.EventSystems;
using Zenject;
using Tangle.App.Services.AudioFX;

/// <summary>
/// Opens the button's link from the Button onClick listener; OnPointerClick only plays the click
/// sound.
/// </summary>
public class ButtonLinkHandler : MonoBehaviour, IPointerClickHandler
{
    private Button button;
    private IAudioFXService _audioFX;

    void Awake()
    {
        button = GetComponent<Button>();
        if (button != null)
        {
            button.onClick.AddListener(OpenLink);
        }
    }

    void Start()
    {
        // Start checks the key only once, which usually runs before the download completes, so
        // this error can appear even for valid names.
        string link = LinkLoader.GetLinkForButton(button.name);
        if (link == null)
        {
            Debug.LogError("Link not found for button: " + button.name);
        }
    }

    [Inject]
    public void Construct(IAudioFXService audioFXService)
    {
        _audioFX = audioFXService;
    }

    void OpenLink()
    {
        // Returns null until the link list download finishes, so clicks made before then do
        // nothing.
        string link = LinkLoader.GetLinkForButton(button.name);
        if (!string.IsNullOrEmpty(link))
        {
            Application.OpenURL(link); // Open the link in a web browser
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Throws if injection has not run, because _audioFX is only set in Construct.
        _audioFX.Play(AudioKey.CLICK, 1f);
    }
}
