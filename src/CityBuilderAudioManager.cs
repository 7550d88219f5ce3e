/*
 * Keeps one persistent audio manager per GameObject name across scene loads and lets other code
 * look it up by that name.
 */
using UnityEngine;
using System.Collections.Generic;

public class CityBuilderAudioManager : AudioManager {
    private static Dictionary<string, CityBuilderAudioManager> InstanceDictionary;

    // Use this for initialization
    void Awake() {
        if (InstanceDictionary == null) {
            InstanceDictionary = new Dictionary<string, CityBuilderAudioManager>();
        }
        // A second object whose name is already registered is destroyed, so the first one stays.
        if (InstanceDictionary.ContainsKey(gameObject.name)) {
            Destroy(gameObject);
        }
        else {
            DontDestroyOnLoad(gameObject);
            InstanceDictionary.Add(gameObject.name, this);
        }
    }

    void OnDestroy() {
        CityBuilderAudioManager tmp;
        // Removes the entry only if it points to this instance, so a destroyed duplicate leaves
        // the original registered.
        if (InstanceDictionary != null && InstanceDictionary.TryGetValue(gameObject.name, out tmp) && tmp == this) {
            InstanceDictionary.Remove(gameObject.name);
        }
    }

    /// <summary>
    /// Returns null when nothing with that name has been registered.
    /// </summary>
    public static CityBuilderAudioManager GetInstance(string gameObjectName) {
        CityBuilderAudioManager cam = null;
        if (InstanceDictionary != null) {
            InstanceDictionary.TryGetValue(gameObjectName, out cam);
        }
        return cam;
    }
}
