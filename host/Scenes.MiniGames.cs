using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The client's scenes: "Runner", "Mini Golf" and "Petanque".
/// </summary>
public static partial class Scenes
{
    static void RegisterMiniGames()
    {
    }
}
