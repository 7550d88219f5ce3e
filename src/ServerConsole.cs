using UnityEngine;
using Windows;

/// <summary>
/// Holds no members and adds no behaviour.
/// </summary>
public class ServerConsole : MonoBehaviour
{
}
