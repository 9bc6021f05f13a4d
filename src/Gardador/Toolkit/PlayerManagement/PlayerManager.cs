/*
 * Keeps a fixed array of player slots, sized to maxPlayers and filled with empty entries in Start,
 * which must run before any lookup. PollPlayers finds the slot that holds an input ID. On Join it
 * fills the first free slot with a player whose playerID is that slot's index, and on Leave it
 * empties that slot again. Lookups return a new empty PlayerInfo when nothing matches.
 */
using Gardador.Toolkit.Utils;
using UnityEngine;

namespace Gardador.Toolkit.PlayerManagement
{
    public class PlayerManager : Singleton<PlayerManager>
    {
        public enum PlayerPollEvent
        {
            Join,
            leave
        }

        public class PlayerPollResult
        {
            public enum PlayerPollResultOutcome
            {
                None,
                Join,
                Leave,
                FailedToJoin,
            }
            /// <summary>
            /// Defaults to no outcome and an empty info; only a successful join fills info.
            /// </summary>
            public PlayerPollResultOutcome result = PlayerPollResultOutcome.None;
            public PlayerInfo info = PlayerInfo.empty;
        }

        public PlayerInfo[] players;
        public int maxPlayers = 4;

        private void Start()
        {
            players = new PlayerInfo[maxPlayers];
            for (int i = 0; i < players.Length; i++)
            {
                players[i] = PlayerInfo.empty;
            }
        }

        public PlayerInfo GetPlayer(int index)
        {
            return players[index];
        }

        /// <summary>
        /// Linear search. An ID of -1 matches the first empty slot, because empty entries carry
        /// playerID -1.
        /// </summary>
        public PlayerInfo GetPlayerByID(int ID)
        {
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i].playerID == ID)
                {
                    return players[i];
                }
            }

            return PlayerInfo.empty;
        }

        public PlayerInfo GetPlayerByInputID(int ID)
        {
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i].inputID == ID)
                {
                    return players[i];
                }
            }
            return PlayerInfo.empty;
        }

        public PlayerPollResult PollPlayers(PlayerPollEvent pollEvent, int inputIdentifier)
        {
            // An input with no slot yields an empty info, whose isAssigned is false.
            PlayerInfo p = GetPlayerByInputID(inputIdentifier);

            var result = new PlayerPollResult();

            result.result = PlayerPollResult.PlayerPollResultOutcome.None;

            int playerSlot = -1;

            switch (pollEvent)
            {
                case PlayerPollEvent.Join:
                    // A Join from an input that already holds a slot leaves the outcome as None.
                    if (!p.isAssigned)
                    {
                        result.result = PlayerPollResult.PlayerPollResultOutcome.Join;
                        playerSlot = GetNextEmptySlot();
                        if (playerSlot > -1)
                        {
                            // The slot index doubles as playerID; for example, the first free slot
                            // at index 2 gives playerID 2. teamID stays 0.
                            p = new PlayerInfo { playerID = (sbyte)playerSlot, clientID = -1, inputID = (sbyte)inputIdentifier };
                            result.info = p;
                            players[playerSlot] = p;
                            Debug.Log("Player joined: " + p + " at slot " + playerSlot);
                            return result;
                        }
                        else
                        {
                            Debug.Log("Unable to join game: No free slots.");
                            result.result = PlayerPollResult.PlayerPollResultOutcome.FailedToJoin;
                        }
                    }
                    break;
                case PlayerPollEvent.leave:
                    // A Leave from an input with no slot leaves the outcome as None.
                    if (p.isAssigned)
                    {
                        // GetSlot matches on playerID and clientID through the == operator.
                        playerSlot = GetSlot(p);
                        if (playerSlot > -1)
                        {
                            Debug.Log("Player left: " + p);
                            players[playerSlot] = PlayerInfo.empty;
                            result.result = PlayerPollResult.PlayerPollResultOutcome.Leave;
                        }
                    }
                    else
                    {

                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Scans the first maxPlayers entries and returns -1 when every one of them is assigned.
        /// </summary>
        private int GetNextEmptySlot()
        {
            for (int i = 0; i < maxPlayers; i++)
            {
                if (!players[i].isAssigned)
                {
                    return i;
                }
            }

            return -1;
        }

        private int GetSlot(PlayerInfo info)
        {
            for (int i = 0; i < maxPlayers; i++)
            {
                if (info == players[i])
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Writes a player straight into index playerID, with the same value as its input ID and
        /// team -1, replacing whatever the slot held. clientID stays 0.
        /// </summary>
        public void AddPlayer(int playerID)
        {
            PlayerInfo info = new PlayerInfo();
            info.inputID = (sbyte)playerID;
            info.playerID = (sbyte)playerID;
            info.teamID = -1;

            players[playerID] = info;
        }
    }
}
