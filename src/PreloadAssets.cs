/*
 * Loads a list of prefabs from Resources one at a time, then, in the fakeMenu scene, loads the
 * city scene asynchronously. Each stage fills half of a scrollbar. A single instance survives
 * scene changes unless IsDestroyOnLoad is set, and the loaded prefabs are then fetched by name.
 */
using System.Collections.Generic;
using System.Collections;
using System.IO;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PreloadAssets : MonoBehaviour
{
    private static PreloadAssets instance;
    public bool SkipTime, IsDestroyOnLoad;
    public Scrollbar ToFill;
    public int TimeElapsedSinceLastTime = 1 * 60 * 60;
    private AsyncOperation aO;
    private ResourceRequest rR;

    public List<string> ToLoad;
    public string path;
    private List<GameObject> loaded = new List<GameObject>();
    private bool lvlLoaded;
    private bool loadingLaunch;

    public string playerId;

    [HideInInspector] public string SIP;
    [HideInInspector] public int SPort;

    private bool loadAsset;
    private bool onLoad;

    public static PreloadAssets Instance
    {
        get
        {
            return instance;
        }
    }

    public void Awake()
    {
        if (instance == null)
            instance = this;
        else
        {
            // A duplicate resets the surviving instance so it can launch the scene load again,
            // then removes itself.
            instance.Reset();
            Destroy(gameObject);
            return;
        }
        if (!IsDestroyOnLoad)
            DontDestroyOnLoad(gameObject);

        if (SceneManager.GetActiveScene().name == "fakeMenu")
            LaunchInitialLoad();
    }

    public void LaunchInitialLoad()
    {
        loadAsset = true;
    }

    public void Reset()
    {
        loadingLaunch = false;
    }

    public GameObject GetAssets(string name)
    {
        // Returns the first loaded prefab with that name, or null.
        return loaded.Find(x => x.name == name);
    }

    public void GetAllPaths()
    {
        ToLoad.Clear();
        foreach (string file in Directory.GetFiles("Assets/Resources/" + path, "*.prefab", SearchOption.AllDirectories))
        {
            // Prefabs whose path contains these words are skipped. The rest become Resources
            // paths, so Assets/Resources/Props/Trees/Oak.prefab becomes Props/Trees/Oak.
            if (file.Contains("Animation") || file.Contains("Characters") || file.Contains("HeadSets") || file.Contains("MicroGame"))
                continue;
            string temp = file.Replace("Assets/Resources/", string.Empty);
            temp = temp.Replace("\\", "/");
            temp = temp.Replace(".prefab", string.Empty);
            ToLoad.Add(temp);
        }
    }

    IEnumerator Loadlvl()
    {
        aO = SceneManager.LoadSceneAsync("city");
        yield return aO;
    }

    IEnumerator Load(string path)
    {
        rR = Resources.LoadAsync<GameObject>(path);
        while (!rR.isDone)
            yield return null;
        if (rR.asset != null)
        {
            loaded.Add((GameObject)rR.asset);
            onLoad = false;
        }
    }

    void Update()
    {
        if (lvlLoaded)
            return;

        if ((loadAsset && loaded.Count < ToLoad.Count))
        {
            // One request runs at a time, for the entry at index loaded.Count. Appending its
            // result, even a null asset, moves loading on to the next entry.
            if (rR == null)
            {
                rR = Resources.LoadAsync<GameObject>(ToLoad[loaded.Count]);
            }
            else if (rR.isDone)
            {
                loaded.Add((GameObject)rR.asset);
                rR = null;
                onLoad = false;
            }
        }
        else if (loaded.Count == ToLoad.Count && !loadingLaunch)
        {
            if (SceneManager.GetActiveScene().name == "fakeMenu")
            {
                // Runs once, because loadingLaunch stays set until Reset.
                StartCoroutine("Loadlvl");
                loadingLaunch = true;
            }
        }

        if (ToFill != null)
        {
            // Assets fill the first half and scene progress the second. For example, 3 of 6
            // prefabs gives 0.25, and all prefabs with progress 0.5 gives 0.75.
            float fill = ((float)loaded.Count / (float)ToLoad.Count) * 0.5f;
            if (aO != null)
            {
                // Past 0.9 progress, lvlLoaded stops all further updates.
                if (aO.progress > 0.9f)
                    lvlLoaded = true;
                fill += (aO.progress) * 0.5f;
            }
            ToFill.size = fill;
        }
    }
}
