// Stand-in for Unity's old networking and assertions: bare, only the types the project names.
namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
    }

    public class NetworkReader
    {
    }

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

namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
