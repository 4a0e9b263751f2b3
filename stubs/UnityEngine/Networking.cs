// Stand-in for the Unity engine's networking (UnityEngine.Networking) and Addressables
// (UnityEngine.AddressableAssets). Not the real engine: one player hosts, so the server is always active;
// addressable keys are looked up in the game stand-in's resources.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        public static bool active => true;
    }

    public class NetworkIdentity : Behaviour { }

    public class NetworkWriter
    {
        internal readonly List<int> values = new List<int>();

        public void Write(int value) => values.Add(value);
    }

    public class NetworkReader
    {
        private readonly Queue<int> values;

        public NetworkReader(NetworkWriter writer) { values = new Queue<int>(writer.values); }

        public int ReadInt32() => values.Dequeue();
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        /// <summary>Keys are looked up in the game stand-in's resources.</summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object =>
            new AsyncOperationHandle<T>(RoR2.LegacyResourcesAPI.Load<T>(key.ToString()));
    }

    public struct AsyncOperationHandle<T>
    {
        private readonly T result;

        public AsyncOperationHandle(T result) { this.result = result; }

        public T WaitForCompletion() => result;
    }
}
