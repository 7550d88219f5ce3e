/*
 * Packs a power-up name and its count into a one-entry dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.SceneManagement;

public class PowerUpAnalytics
{
    public static void LaunchPowerUpEvent(string name, int count)
    {
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        dictionary.Add(name, count);
    }
}
