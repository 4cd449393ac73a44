/*
 * Spawns a persistent loading overlay at startup and shows it, with a percentage, only while a
 * networked scene load is in progress.
 */
using UnityEngine;
using Mirror;
using TMPro;

public class LoadingScreen : MonoBehaviour
{
    public GameObject Canvas;
    public TMP_Text LoadingText;

    const string RESOURCE_NAME = "UI/LoadingScreen";

    [RuntimeInitializeOnLoadMethod]
    static void Create()
    {
        // DontDestroyOnLoad keeps the overlay alive through the scene changes it reports on.
        DontDestroyOnLoad(Instantiate(Resources.Load(RESOURCE_NAME)) as GameObject);
    }

    bool loading {
        get {
            // is something loading?
            return NetworkManager.loadingSceneAsync != null &&
                  !NetworkManager.loadingSceneAsync.isDone;
        }
    }

    private void Update()
    {
        // activate/deactivate loading screen depending on mode
        Canvas.SetActive(loading);

        // show loading progress
        if (loading)
        {
            // progress runs from 0 to 1, so 0.45 displays as 45%.
            LoadingText.text = $"Loading... ({NetworkManager.loadingSceneAsync.progress * 100}%)";
        }
    }
}
