// Tests of the toolkit's pooling, SaveManager, PlayerManager and NetworkPooling.
using System;
using System.IO;
using Gardador.Toolkit.Data;
using Gardador.Toolkit.PlayerManagement;
using Gardador.Toolkit.Pooling;
using Gardador.Toolkit.Save;
using Gardador.Toolkit.Utils;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using Outcome = Gardador.Toolkit.PlayerManagement.PlayerManager.PlayerPollResult.PlayerPollResultOutcome;

namespace Tests
{
    public class ToolkitTests
    {
        /// <summary>
        /// Wraps the databases in an inactive DataCore and activates it only after they and the
        /// build identifier are set, so its startup sees both.
        /// </summary>
        static DataCore Core(params ScriptableObject[] databases)
        {
            var go = new GameObject("DataCore");
            go.SetActive(false);
            var core = go.AddComponent<DataCore>();
            core.databases = databases;
            core.buildIdentifier = "build-7";
            go.SetActive(true);
            return core;
        }

        /// <summary>
        /// The template is created inactive, so it never runs in the scene itself.
        /// </summary>
        static Poolable Prefab(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go.AddComponent<Poolable>();
        }

        // A fresh world with one pool, "Sparks", built by DataCore.
        static Poolable Pools(int initialSize)
        {
            // The single pool gets index 0 and the name "Sparks", with initialSize copies made
            // when the DataCore starts.
            Engine.Reset();
            Poolable prefab = Prefab("Spark");
            var pools = ScriptableObject.CreateInstance<PoolDatabase>();
            pools.data = new[] { new PoolDatabase.PoolInfo { name = "Sparks", prefab = new[] { prefab }, initialSize = initialSize } };
            Core(pools);
            Engine.Frame();
            return prefab;
        }

        [Fact]
        public void Pools_PopPushCleanUpInsertAndBind()
        {
            Poolable prefab = Pools(3);
            // Binding is set before activation, on an object popped without it.
            var target = new GameObject("Target").transform;
            // Passing false returns the object inactive, so the binding can be set before its
            // first activation.
            Poolable bound = PoolDatabase.Pop("Sparks", false);
            bound.bindObject = target;
            bound.bindOffset = new Vector3(0, 2, 0);
            bound.gameObject.SetActive(true);
            target.position = new Vector3(4, 0, 1);
            Engine.Frame();
            // The bound object follows its target plus the offset: (4, 0, 1) + (0, 2, 0) gives (4,
            // 2, 1).
            Assert.Equal(new Vector3(4, 2, 1), bound.transform.position);
            // The pool's parent already holds the three copies made at start-up.
            Assert.Equal(3, bound.parentObject.childCount);

            // The same pool is reached by prefab, by name and by index.
            Poolable[] popped = { PoolDatabase.Pop(prefab.gameObject), PoolDatabase.Pop("Sparks"), PoolDatabase.Pop(0) };
            Assert.All(popped, p => Assert.True(p.isAlive && p.gameObject.activeSelf));
            popped[0].Push();
            PoolDatabase.Push(popped[1]);
            Assert.False(popped[0].isAlive || popped[1].isAlive);
            // CleanUp returns every object still out, including the bound one and the one never
            // pushed.
            PoolDatabase.CleanUp();
            Assert.False(popped[2].isAlive || bound.isAlive);

            // The runtime pool takes the next index after Sparks, 1; its objects carry Unity's
            // "(Clone)" suffix from instantiation.
            Assert.Equal(1, PoolDatabase.InsertRuntime(Prefab("Ball"), 1));
            Assert.Equal("Ball(Clone)", PoolDatabase.Pop(1).name);
        }

        public class Progress : SaveManager.SaveData
        {
            public float speed;
            public int level;
            public bool done;
            public string title;
            public long score;
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(false, true)]
        [InlineData(true, false)]
        [InlineData(true, true)]
        public void SaveManager_SavesLoadsCountsAndDeletes(bool usePlayerPrefs, bool useEncryption)
        {
            Engine.Reset();
            // A unique temporary folder keeps file saves from different runs and theory cases
            // apart, and the finally block removes it.
            string folder = Path.Combine(Path.GetTempPath(), "toolkit-tests-" + Guid.NewGuid().ToString("N"));
            Application.dataPath = Path.Combine(folder, "Data");
            Core();
            SaveManager saves = Singleton<SaveManager>.Instance;
            saves.usePlayerPrefs = usePlayerPrefs;
            saves.useEncryption = useEncryption;
            if (useEncryption)
            {
                saves.GenerateKey();
            }
            try
            {
                // The score of 2^40 (1,099,511,627,776) lies beyond the int range, so the long
                // must survive the round trip whole.
                saves.WriteToSave(new Progress { speed = 2.5f, level = 3, done = true, title = "Rex", score = 1L << 40 });
                saves.Save(0);
                saves.WriteToSave(new Progress { level = 9 });
                saves.Save(1);
                Assert.Equal(2, saves.GetSaveCount());
                // The file for slot 1 is named with a four-digit slot number, and it exists only
                // when PlayerPrefs are not used.
                Assert.Equal(usePlayerPrefs, !File.Exists(Path.Combine(folder, "Save", "savedata_0001.sav")));

                saves.Load(0);
                Progress loaded = saves.GetObject<Progress>(0);
                // The build identifier is not set by the test on Progress; it comes from the
                // DataCore's "build-7".
                Assert.Equal((2.5f, 3, true, "Rex", 1L << 40, "build-7"), (loaded.speed, loaded.level, loaded.done, loaded.title, loaded.score, loaded.buildIdentifier));
                saves.Load(1);
                // GetObject takes an index into the loaded data, not a slot, so index 0 reads slot
                // 1's single object.
                Assert.Equal(9, saves.GetObject<Progress>(0).level);

                saves.DeleteSave(1);
                Assert.Equal(1, saves.GetSaveCount());
                // A slot past a gap is saved, loaded and deleted.
                saves.WriteToSave(new Progress { level = 5 });
                // Slots 1 and 2 are empty here, so slot 3 is saved past a gap.
                saves.Save(3);
                saves.Load(3);
                Assert.Equal(5, saves.GetObject<Progress>(0).level);
                saves.DeleteAllSaves();
                Assert.Equal(0, saves.GetSaveCount());
            }
            finally
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        static PlayerManager Players(int maxPlayers)
        {
            Engine.Reset();
            PlayerManager players = Singleton<PlayerManager>.Instance;
            players.maxPlayers = maxPlayers;
            // The slots are set in Start.
            Engine.Frame();
            return players;
        }

        [Fact]
        public void PlayerManager_JoinsLooksUpLeavesAndAdds()
        {
            PlayerManager players = Players(4);

            // Each join takes the lowest free slot: input 5 becomes player 0 and input 6 becomes
            // player 1.
            PlayerManager.PlayerPollResult joined = players.PollPlayers(PlayerManager.PlayerPollEvent.Join, 5);
            players.PollPlayers(PlayerManager.PlayerPollEvent.Join, 6);

            Assert.Equal((Outcome.Join, 0, 5), (joined.result, (int)joined.info.playerID, (int)joined.info.inputID));
            Assert.Equal(6, players.GetPlayer(1).inputID);
            Assert.Equal(6, players.GetPlayerByID(1).inputID);
            Assert.Equal(1, players.GetPlayerByInputID(6).playerID);
            // When input 5 leaves, player 0's slot is no longer assigned.
            Assert.Equal(Outcome.Leave, players.PollPlayers(PlayerManager.PlayerPollEvent.leave, 5).result);
            Assert.False(players.GetPlayer(0).isAssigned);
            players.AddPlayer(3);
            // The asserts show AddPlayer(3) giving input 3 player ID 3, although slot 0 is free
            // again.
            Assert.Equal(3, players.GetPlayerByInputID(3).playerID);
        }

        [Fact]
        public void NetworkPooling_SerializesNothing()
        {
            Engine.Reset();
            var pooling = new GameObject("Network").AddComponent<NetworkPooling>();

            // A false return from OnSerialize means nothing was written, even on the initial
            // state.
            Assert.False(pooling.OnSerialize(new NetworkWriter(), true));
        }

        // Rules.

        [Fact]
        public void Pools_PopUnknownName_Throws()
        {
            Pools(1);

            // Looking up a name that no pool has throws instead of returning null.
            Assert.Throws<InvalidOperationException>(() => PoolDatabase.Pop("Nothing"));
        }

        [Fact]
        public void Pools_EmptyPool_GrowsByOneOnPop()
        {
            Pools(1);

            // The pool starts with one copy; the second pop finds it empty and makes one more,
            // bringing the children to two.
            Poolable first = PoolDatabase.Pop(0);
            Poolable second = PoolDatabase.Pop(0);

            Assert.NotSame(first, second);
            Assert.Equal(2, second.parentObject.childCount);
        }

        [Fact]
        public void Pools_DoublePush_QueuesOnce()
        {
            Pools(1);
            Poolable popped = PoolDatabase.Pop(0);

            popped.Push();
            popped.Push();

            // If the double push had queued the object twice, the two pops would return the same
            // object.
            Assert.NotSame(PoolDatabase.Pop(0), PoolDatabase.Pop(0));
        }

        [Fact]
        public void Pools_DelayedPush_ReturnsOnlyAfterItsTime()
        {
            Pools(1);
            Poolable popped = PoolDatabase.Pop(0);

            popped.Push(0.5f);
            // The first wait stops short of the 0.5-second delay and the second passes it, so the
            // object goes back only after its time.
            Engine.Frames(27);
            Assert.True(popped.isAlive);
            Engine.Frames(6);
            Assert.False(popped.isAlive);
        }

        [Fact]
        public void PlayerManager_SecondJoinFromSameInput_IsNone_FullHouse_FailsToJoin()
        {
            PlayerManager players = Players(2);

            players.PollPlayers(PlayerManager.PlayerPollEvent.Join, 1);
            // A second join from an input that is already playing changes nothing and reports
            // None.
            Assert.Equal(Outcome.None, players.PollPlayers(PlayerManager.PlayerPollEvent.Join, 1).result);
            players.PollPlayers(PlayerManager.PlayerPollEvent.Join, 2);
            // With maxPlayers 2 and both slots taken, a third input gets FailedToJoin.
            Assert.Equal(Outcome.FailedToJoin, players.PollPlayers(PlayerManager.PlayerPollEvent.Join, 3).result);
        }
    }
}
