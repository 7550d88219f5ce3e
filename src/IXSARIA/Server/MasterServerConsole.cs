using UnityEngine;
using System.Net.Sockets;
namespace IXSARIA.Server
{
    public class MasterServerConsole : MonoBehaviour
    {
       
    }
}
