/*
 * Stages scenes for filming. Nothing but initKey is read until Init has run. After that, key
 * presses toggle groups of objects on and off, and a list of movie scenes moves and shows objects
 * on timers. Awake builds the key-to-list map from the inspector groups. Init fills lists and
 * items from tags and names and sizes the countdowns for the current scene. Update handles
 * toggling, scene switching and timed placement. When every object of a scene is placed, that
 * scene's eventsOnLoad fires once. SwitchSceneKey resets the current scene's objects and moves to
 * the next scene, wrapping to the first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class MovieCaptureTool : MonoBehaviour
{
    [Serializable]
    public struct ObjectState
    {
        public GameObject item;
        public Vector3 futurePosition;
        public Vector3 futureRotation;
        /// <summary>
        /// Seconds after the scene starts before the item is moved, turned and activated.
        /// </summary>
        public float initTimer;
        /// <summary>
        /// When non-empty, Init replaces item with the object GameObject.Find returns for this
        /// name.
        /// </summary>
        public string findItemFromName;
        /// <summary>
        /// When true, UnloadMovieScene leaves this object where it is and active.
        /// </summary>
        public bool dontResetBetweenScenes;
    }

    [Serializable]
    public struct ObjectGroup
    {
        public KeyCode key;
        public List<GameObject> objectList;
        /// <summary>
        /// When non-empty, Init appends every object carrying this tag to objectList.
        /// </summary>
        public string findObjectsFromTag;
    }

    [Serializable]
    public struct MovieScene
    {
        public UnityEvent eventsOnLoad;
        public List<ObjectState> objectList;
    };

    #region attibutes

    public KeyCode initKey;
    public List<ObjectGroup> ActivableObjectGroups;
    public KeyCode SwitchSceneKey;
    public List<MovieScene> MovieSceneList;

    // activable object attributes
    private bool isInitialized;
    /// <summary>
    /// Maps each group's key to its object list; Init's tag additions reach these same lists
    /// because the struct copies share the list reference.
    /// </summary>
    private Dictionary<KeyCode, List<GameObject>> ActivableObjects;
    /// <summary>
    /// Per key, the activation value the next press applies; a key not yet present counts as false.
    /// </summary>
    private Dictionary<KeyCode, bool> ActivableObjectsStates;

    // movie scene attributes
    private int currentMovieSceneIndex;
    private bool isCurrentSceneLoaded;
    /// <summary>
    /// Elapsed seconds per object of the current scene, in the same order as its objectList.
    /// </summary>
    private List<float> countdowns;
    #endregion

    #region unity override
    void Start()
    {
    }

    void Awake()
    {
        isInitialized = false;
        isCurrentSceneLoaded = false;

        ActivableObjects = new Dictionary<KeyCode, List<GameObject>>();
        ActivableObjectsStates = new Dictionary<KeyCode, bool>();

        foreach (ObjectGroup objGroup in ActivableObjectGroups)
        {
            // Dictionary.Add throws if two groups use the same key.
            ActivableObjects.Add(objGroup.key, objGroup.objectList);
        }
    }

    void Update()
    {
        // initialize
        if (!isInitialized)
        {
            if (Input.GetKeyUp(initKey))
                Init();
            return;
        }

        // set activation for activable objects
        foreach (KeyValuePair<KeyCode, List<GameObject>> objGroup in ActivableObjects)
        {
            if (objGroup.Key != KeyCode.None && Input.GetKeyUp(objGroup.Key))
            {
                if (!ActivableObjectsStates.ContainsKey(objGroup.Key))
                    ActivableObjectsStates.Add(objGroup.Key, false);

                // The stored state is applied and then flipped, so the first press of a key
                // deactivates its objects and the second press activates them.
                ActivateObjectList(ActivableObjectsStates[objGroup.Key], objGroup.Value);
                ActivableObjectsStates[objGroup.Key] = !ActivableObjectsStates[objGroup.Key];
            }
        }

        // reseting the scene
        if (Input.GetKeyUp(SwitchSceneKey))
        {
            UnloadMovieScene(currentMovieSceneIndex);

            countdowns.Clear();
            isCurrentSceneLoaded = false;
            // The index wraps, so with three scenes index 2 goes to 0.
            currentMovieSceneIndex = (++currentMovieSceneIndex) % MovieSceneList.Count;

            MovieScene scene = MovieSceneList[currentMovieSceneIndex];
            // A fresh zero-filled list, so every timer of the new scene starts from zero.
            countdowns = new List<float>(new float[scene.objectList.Count]);
        }

        //move objects on timer
        if(!isCurrentSceneLoaded && MovieSceneList.Count > 0)
        {
            bool sceneFinished = true;
            for (int i = 0; i < MovieSceneList[currentMovieSceneIndex].objectList.Count; i++)
            {
                MovieScene currentScene = MovieSceneList[currentMovieSceneIndex];
                ObjectState objstat = currentScene.objectList[i];

                // Objects already placed are skipped here without clearing sceneFinished, so they
                // count as done.
                if (objstat.initTimer < countdowns[i])
                    continue;

                countdowns[i] += Time.deltaTime;

                // With initTimer 0, the first frame's deltaTime already exceeds it, so the object
                // appears on the first frame after the scene starts.
                if (objstat.initTimer < countdowns[i])
                {
                    objstat.item.transform.localPosition = objstat.futurePosition;
                    objstat.item.transform.rotation = Quaternion.Euler(objstat.futureRotation);
                    objstat.item.SetActive(true);
                    MovieSceneList[currentMovieSceneIndex].objectList[i] = objstat;
                }
                else
                {
                    sceneFinished = false;
                }
            }
            if (sceneFinished)
            {
                // Setting this flag stops the timer block, so eventsOnLoad is invoked only once
                // per scene load.
                isCurrentSceneLoaded = sceneFinished;
                MovieSceneList[currentMovieSceneIndex].eventsOnLoad.Invoke();
            }
        }   
    }
    #endregion

    #region functions

    void Init()
    {
        foreach (ObjectGroup group in ActivableObjectGroups)
        {
            if (group.findObjectsFromTag != null && group.findObjectsFromTag != String.Empty)
            {
                group.objectList.AddRange(GameObject.FindGameObjectsWithTag(group.findObjectsFromTag));
            }
        }
        foreach (MovieScene scene in MovieSceneList)
        {
            for (int i = 0; i < scene.objectList.Count; i++)
            {
                ObjectState objState = scene.objectList[i];
                if (objState.findItemFromName != null && objState.findItemFromName != String.Empty)
                {
                    // scene and objState are struct copies, but scene.objectList is the shared
                    // list, so writing objState back into it updates MovieSceneList.
                    objState.item = GameObject.Find(scene.objectList[i].findItemFromName);
                    scene.objectList[i] = objState;
                }
            }
        }
        if(MovieSceneList.Count != 0)
        {
            // Sized for the current scene only; switching scenes rebuilds it for the next one.
            countdowns = new List<float>(new float[MovieSceneList[currentMovieSceneIndex].objectList.Count]);
        }
        isInitialized = true;
    }

    /// <summary>
    /// Activates an entire object list
    /// </summary>
    /// <param name="active">The value which will be applied to the objects' activations.</param>
    /// <param name="objectList">The object list to activate or deactivate</param>
    void ActivateObjectList(bool active, List<GameObject> objectList)
    {
        foreach (GameObject obj in objectList)
        {
            if (obj != null)
                obj.SetActive(active);
        }
    }

    /// <summary> resets the objects' parameters built in the specified scene
    /// </summary>
    /// <param name="sceneIndex"></param>
    void UnloadMovieScene(int sceneIndex)
    {
        foreach (ObjectState objState in MovieSceneList[sceneIndex].objectList)
        {
            if (objState.dontResetBetweenScenes == false)
            {
                // The reset uses world origin and identity rotation, while placement sets
                // localPosition.
                objState.item.transform.position = Vector3.zero;
                objState.item.transform.rotation = Quaternion.Euler(Vector3.zero);
                objState.item.SetActive(false);
            }
        }
    }
        
    #endregion
}
