/*
 * Each frame, rebuilds the match display from the Match and TeamManager singletons: a caption
 * chosen by match state, the clock, both team colour swatches and both scores. It keeps no state
 * beyond its UI references, so everything shown comes from those singletons on that frame.
 */
using UnityEngine;
using Gardador.Toolkit.Utils;
using UnityEngine.UI;

public class ScoreOverlay : MonoBehaviour
{
    public Text timeView;
    public Text team0Score, team1Score;
    public Text overlayCaption;
    public Image team0Color, team1Color;
    public Color defaultColor;
    void Start()
    {

    }

    void Update()
    {
        if (Match.Instance.state == Match.MatchState.GameEnd)
        {
            // The win caption takes the colour of the team winnerTeam names: team 1 only with more
            // goals.
            overlayCaption.color = TeamManager.Instance.GetTeamColor(Match.Instance.teamScores[1] > Match.Instance.teamScores[0] ? 1 : 0);
            overlayCaption.text = Match.Instance.winnerTeam + " WINS!";
        } 
        else if (Match.Instance.state == Match.MatchState.Starting)
        {
            overlayCaption.color = defaultColor;
            // During the countdown the caption is whatever text startCountdownState currently
            // holds.
            overlayCaption.text = Match.Instance.startCountdownState;
        } 
        else if (Match.Instance.state == Match.MatchState.Playing)
        {
            overlayCaption.color = defaultColor;
            overlayCaption.text = string.Empty;
        }
        else if (Match.Instance.state == Match.MatchState.GoalScored)
        {
            // lastScoredTeam is used as an index into TeamManager's teams array, so it must be a
            // valid team index.
            overlayCaption.text = TeamManager.Instance.teams[Match.Instance.lastScoredTeam].name + " SCORED!";
            overlayCaption.color = TeamManager.Instance.GetTeamColor(Match.Instance.lastScoredTeam);
        } else
        {
            // Any other state, Overtime included, blanks the caption but keeps whatever colour it
            // last had.
            overlayCaption.text = string.Empty;
        }

        if(Match.Instance.state == Match.MatchState.Overtime)
        {
            timeView.text = "OT";
        } else {
            // Below ten seconds the clock gains a tenths digit, so 9.46 shows as 9.5, while 42.7
            // rounds to 43.
            if (Match.Instance.matchTime < 10)
            {
                timeView.text = Match.Instance.matchTime.ToString("0.0");
            }
            else
            {
                timeView.text = Match.Instance.matchTime.ToString("0");
            }
        }

        // Read every frame, so a colour changed in team setup appears on the next frame.
        team0Color.color = TeamManager.Instance.GetTeamColor(0);
        team1Color.color = TeamManager.Instance.GetTeamColor(1);

        // Only teams 0 and 1 have score slots on this display.
        team0Score.text = Match.Instance.teamScores[0].ToString();
        team1Score.text = Match.Instance.teamScores[1].ToString();


    }
}
