/*
 * A per-player marker that slides between a neutral middle and two team sides on left and right
 * presses. It keeps TeamManager's rosters and the PlayerManager player's teamID in step with its
 * own teamID. Update reads input and eases the marker toward its slot, and ChangeTeam applies each
 * move.
 */
using UnityEngine;
using Gardador.Toolkit.PlayerManagement;
using Gardador.Toolkit.Utils;

public class TeamSelection : MonoBehaviour
{
    public int playerID;
    public RectTransform rect;
    /// <summary>
    /// -1 means no team; 0 and 1 are the two sides.
    /// </summary>
    public int teamID = -1;
    void OnEnable()
    {
        rect = GetComponent<RectTransform>();
        teamID = -1;

        // Whenever the player list is not empty, players 0 and 1 are both reset to no team.
        if(PlayerManager.Instance.players.Length > 0)
        {
            PlayerManager.Instance.players[0].teamID = -1;
            PlayerManager.Instance.players[1].teamID = -1;
        }
    }
    void Update()
    {
        if(KeyboardInput.GetKeyDown(playerID, KeyboardMap.Left))
        {
            ChangeTeam(-1);
        }
        if (KeyboardInput.GetKeyDown(playerID, KeyboardMap.Right))
        {
            ChangeTeam(1);
        }

        // Target x is -80 for team 0, 80 for team 1, else 0; unscaled time keeps it easing while
        // paused, about a third of the gap per frame at 60 fps.
        rect.localPosition = Vector3.Lerp(rect.localPosition, new Vector3(teamID == 0 ? -80: (teamID == 1? 80: 0), rect.localPosition.y, rect.localPosition.z), Time.unscaledDeltaTime * 20);
    }
    public void ChangeTeam(int delta)
    {
        if (teamID == -1)
        {
            // From the middle, a left press joins team 0 and a right press joins team 1.
            teamID = (delta == -1) ? 0 : 1;
            TeamManager.Instance.teams[teamID].players.Add(playerID);
            PlayerManager.Instance.players[playerID].teamID = (sbyte)teamID;
        } else
        {
            int previousTeam = teamID;
            // Pressing toward the middle leaves a team, while pressing further outward does
            // nothing: team 0 with delta -1 stays on team 0.
            if(teamID == 0 && delta == 1)
            {
                teamID = -1;
            }
            if (teamID == 1 && delta == -1)
            {
                teamID = -1;
            }

            if (teamID == -1)
            {
                // previousTeam is needed here because teamID has already been cleared to -1.
                TeamManager.Instance.teams[previousTeam].players.Remove(playerID);
                PlayerManager.Instance.players[playerID].teamID = -1;
            }

        }

    }
}
