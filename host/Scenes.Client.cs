using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The client's scenes: the start scene, "fakeMenu" and "city".
/// </summary>
public static partial class Scenes
{
    static void RegisterClient()
    {
    }
}
