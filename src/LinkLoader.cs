using System.Collections;
using UnityEngine;
using UnityEngine.Networking; // Required for UnityWebRequest
using System.Collections.Generic;
using Tangle;

[System.Serializable]
public class ButtonLink
{
    public string name; // The key for the link
    public string link; // The URL associated with the link
}

[System.Serializable]
public class ButtonLinkList
{
    public List<ButtonLink> links; // List of button links
}

public class LinkLoader : MonoBehaviour
{
    public bool IsLoaded { get; private set; } = false;
    public bool LoadFailed { get; private set; } = false;
    public ButtonLinkList buttonLinkList; // List to hold loaded button links
    public static LinkLoader instance; // Singleton instance
    public TangleEnvironmentSettings _tangleEnvironmentSettings;

    public LinkLoader(object p)
    {
    }

    private void Awake()
    {
        if (instance == null)
        {
            // The first LinkLoader survives scene loads and owns the list, and any later copy
            // destroys itself before it can start a download.
            instance = this;
            DontDestroyOnLoad(gameObject);
            // The environment of the _tangleEnvironmentSettings field, or Development while none is
            // set.
            string _environment = (_tangleEnvironmentSettings?.EnvironmentType ?? EnvironmentType.Development).ToString();
            StartCoroutine(LoadLinksFromJson(_environment));
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private IEnumerator LoadLinksFromJson(string tangleEnvironmentSettings)
    {
        if (string.IsNullOrEmpty(tangleEnvironmentSettings))
        {
            Debug.LogError("TangleEnvironmentSettings is null or empty!");
            yield break;
        }

        string jsonUrl = GetJsonUrlForEnvironment(tangleEnvironmentSettings);
        if (string.IsNullOrEmpty(jsonUrl))
        {
            Debug.LogError("Invalid environment type or URL.");
            yield break;
        }

        using (UnityWebRequest webRequest = UnityWebRequest.Get(jsonUrl))
        {
            yield return webRequest.SendWebRequest();

            // On failure IsLoaded stays false and LoadFailed is set; buttonLinkList keeps its
            // serialized value, so lookups may return null.
            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Failed to download JSON: " + webRequest.error);
                LoadFailed = true;
                yield break;
            }

            string dataAsJson = webRequest.downloadHandler.text;
            // JsonUtility needs a top-level object with a "links" array whose entries have "name"
            // and "link" fields, and unmatched fields are ignored.
            buttonLinkList = JsonUtility.FromJson<ButtonLinkList>(dataAsJson);
            Debug.Log("Successfully loaded JSON from: " + jsonUrl);

            // Set IsLoaded to true once the data is loaded
            IsLoaded = true;
        }
    }

    private string GetJsonUrlForEnvironment(string environmentType)
    {
        // Determine URL based on environmentType (could use strings or enum)
        switch (environmentType)
        {
            case "Local":
                return "https://downloads.example/env/local.json";
            case "Development":
                return "https://downloads.example/env/development.json";
            case "Production":
                return "https://downloads.example/env/production.json";
            default:
                Debug.LogError("Unknown environment type: " + environmentType);
                return null;
        }
    }

    // Function to get the link based on the button name (key)
    public static string GetLinkForButton(string buttonName)
    {
        // If the JSON has no "links" array, links stays null and the foreach below throws.
        if (instance != null && instance.buttonLinkList != null)
        {
            foreach (ButtonLink buttonLink in instance.buttonLinkList.links)
            {
                // The name match is exact and case-sensitive, and for duplicate names the first
                // entry wins.
                if (buttonLink.name == buttonName)
                {
                    return buttonLink.link; // Return the matching link
                }
            }
        }
        return null; // Return null if the key is not found
    }
}
