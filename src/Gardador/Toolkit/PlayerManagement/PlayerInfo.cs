/*
 * Identifies a player slot with signed-byte IDs, where -1 marks an unset ID; a player counts as
 * assigned once playerID is 0 or more. The equality operators compare only playerID and clientID,
 * and that is what PlayerManager relies on to locate a slot.
 */
namespace Gardador.Toolkit.PlayerManagement
{
    [System.Serializable]
    public class PlayerInfo
    {
        public sbyte playerID;
        public sbyte teamID;
        public sbyte clientID;
        public sbyte inputID;

        public bool isAssigned { get { return playerID > -1; } }

        /// <summary>
        /// Returns a fresh instance on every call; teamID stays 0 because it is not set here.
        /// </summary>
        public static PlayerInfo empty
        {
            get
            {
                return new PlayerInfo { playerID = -1, clientID = -1, inputID = -1 };
            }
        }

        public override string ToString()
        {
            return string.Format("Player {0}, Input {1}, Client {2}", playerID, inputID, clientID);
        }

        /// <summary>
        /// Two empty infos compare equal, because both carry playerID -1 and clientID -1.
        /// </summary>
        public static bool operator ==(PlayerInfo a, PlayerInfo b)
        {
            return a.playerID == b.playerID && a.clientID == b.clientID;
        }

        public static bool operator !=(PlayerInfo a, PlayerInfo b)
        {
            return !(a.playerID == b.playerID && a.clientID == b.clientID);
        }

        /// <summary>
        /// Equals compares the fields the hash is built from, inputID included, so it can disagree
        /// with ==.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is PlayerInfo other)
                return other.playerID == playerID && other.clientID == clientID && other.inputID == inputID;
            else
                return false;
        }

        public override int GetHashCode()
        {
            // Uses seed 23 and multiplier 23; int arithmetic wraps on overflow in the default
            // unchecked context.
            int hash = 23;
            hash = hash * 23 + playerID.GetHashCode();
            hash = hash * 23 + clientID.GetHashCode();
            hash = hash * 23 + inputID.GetHashCode();
            return hash;
        }
    }
}
