/*
 * A network behaviour with no synced state: OnSerialize writes nothing and reports no change, and
 * OnDeserialize reads nothing.
 */
using UnityEngine;
using UnityEngine.Networking;


namespace Gardador.Toolkit.Pooling
{
    public class NetworkPooling : NetworkBehaviour
    {
        private void UNetVersion() { }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            return false;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
        }
    }

}
