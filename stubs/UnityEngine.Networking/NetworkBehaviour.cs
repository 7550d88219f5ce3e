// Stands in for UnityEngine.Networking.NetworkBehaviour: a MonoBehaviour whose state UNET's high-level
// API would copy to the network. Nothing here replicates; the serialisation hooks write and read nothing.
namespace UnityEngine.Networking
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            return false;
        }

        public virtual void OnDeserialize(NetworkReader reader, bool initialState)
        {
        }
    }
}
