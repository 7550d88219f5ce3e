using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The client's scenes: the friends' camping.
/// </summary>
public static partial class Scenes
{
    static void RegisterFriends()
    {
    }
}
