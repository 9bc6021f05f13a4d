using Gardador.Toolkit.Utils;
using UnityEngine;

namespace Gardador.Toolkit.Data
{
    /// <summary>
    /// Holds the project's databases. At start it indexes all of them, then runs each one's
    /// InitializeRuntime as a coroutine on this object.
    /// </summary>
    public class DataCore : Singleton<DataCore>
    {
        public string buildIdentifier;

        /// <summary>
        /// Each entry is an IDatabaseInterface.
        /// </summary>
        public ScriptableObject[] databases;

        void Awake()
        {
            if (databases == null)
            {
                return;
            }

            // All are indexed before any initializes, so one database can read another's instance.
            for (int i = 0; i < databases.Length; i++)
            {
                IDatabaseInterface database = databases[i] as IDatabaseInterface;
                if (databases[i] && database != null)
                {
                    database.UpdateDataIndexing();
                }
            }

            for (int i = 0; i < databases.Length; i++)
            {
                IDatabaseInterface database = databases[i] as IDatabaseInterface;
                if (databases[i] && database != null)
                {
                    StartCoroutine(database.InitializeRuntime(new CoroutineFrameSkip(4f)));
                }
            }
        }
    }
}
