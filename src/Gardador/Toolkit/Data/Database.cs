using System.Collections;
using Gardador.Toolkit.Utils;
using UnityEngine;

namespace Gardador.Toolkit.Data
{
    /// <summary>
    /// A ScriptableObject holding entries of one kind. The static instance points at the database of
    /// this type that DataCore holds, once it has been indexed.
    /// </summary>
    public class Database<TSelf, TEntry> : ScriptableObject, IDatabaseInterface
        where TSelf : Database<TSelf, TEntry>
        where TEntry : DatabaseEntry
    {
        public static TSelf instance;

        public static bool Exists
        {
            get { return instance; }
        }

        public TEntry[] data;

        public int size
        {
            get { return data != null ? data.Length : 0; }
        }

        /// <summary>
        /// Indexes the database of this type that DataCore holds. Never creates a DataCore, so
        /// without one Exists stays false.
        /// </summary>
        public static void TryInitialize()
        {
            if (!Singleton<DataCore>.Exists)
            {
                return;
            }

            ScriptableObject[] databases = Singleton<DataCore>.Instance.databases;
            if (databases == null)
            {
                return;
            }

            for (int i = 0; i < databases.Length; i++)
            {
                TSelf database = databases[i] as TSelf;
                if (database)
                {
                    database.UpdateDataIndexing();
                    return;
                }
            }
        }

        public virtual IEnumerator InitializeRuntime(CoroutineFrameSkip frameskip)
        {
            yield break;
        }

        public void UpdateDataIndexing()
        {
            instance = (TSelf)this;
        }
    }
}
