// Stand-in for Mirror (network manager with its registered spawn prefabs, identities, client state)
// and Photon Voice's Recorder. There is no network: the host counts as connected while
// NetworkClient.active is true.
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton { get; internal set; }
        public List<GameObject> spawnPrefabs = new List<GameObject>();

        private void Awake() => singleton = this;
    }

    public class NetworkIdentity : MonoBehaviour
    {
        public uint assetId;
    }

    public static class NetworkClient
    {
        public static bool active { get; set; }
    }
}

namespace Photon.Voice.Unity
{
    public class Recorder : MonoBehaviour
    {
        public bool TransmitEnabled { get; set; }
    }
}
