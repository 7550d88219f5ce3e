using UnityEngine;

namespace Windows
{
    /// <summary>
    /// Holds no members.
    /// </summary>
    public class ConsoleWindow
    {
    }
}
