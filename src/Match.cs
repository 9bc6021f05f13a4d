using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Gardador.Toolkit.Utils;
using Gardador.Toolkit.PlayerManagement;
using Gardador.Toolkit.Audio;

public class Match : Singleton<Match>
{
    public enum MatchState
    {
        Starting,
        Playing,
        GoalScored,
        Overtime,
        GameEnd
    }
    public MatchState state;
    public Ball ball;
    public int[] teamScores;
    public CorgiController[] players;
    public Goal[] goals;
    public float matchTime = 60f;
    public string startCountdownState { get; private set; }
    public int lastScoredTeam { get; set; }
    public bool isOvertime { get; private set; }

    public bool isPlaying
    {
        get
        {
            return state == MatchState.Playing || state == MatchState.Overtime;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        Time.timeScale = 1f;

        // Init
        teamScores = new int[2];
        ball = FindObjectOfType<Ball>();
        matchTime = 60f;
        
        // Assign human controls for the players, thereby setting them to human control
        Reset();

        for (int i = 0; i < 2; i++)
        {
            // A teamID of -1 means that controller slot has no team and gets no corgi.
            if (PlayerManager.Instance.players[i].teamID != -1)
                SwitchPlayer(PlayerManager.Instance.players[i].teamID, i);
        }

        StartCoroutine(StateUpdate());
    }

    // Update is called once per frame
    void Update()
    {
        // While playing, a player with a team hands its control to the next corgi of that team.
        for (int i = 0; i < 2; i++)
        {
            if (isPlaying && PlayerManager.Instance.players[i].teamID != -1 && KeyboardInput.GetKeyDown(i, KeyboardMap.Switch))
                SwitchPlayer(PlayerManager.Instance.players[i].teamID, i);
        }
    }

    /// <summary>
    /// Hands any Human corgi on this team with the same controller back to AI, then gives the
    /// controller to the first AI corgi of the team other than the one just released.
    /// </summary>
    void SwitchPlayer(int team, int controller)
    {
        CorgiController old = null;
        for (int i = 0; i < players.Length; i++)
        {
            if (players[i].teamID == team)
            {
                if (players[i].controlType == CorgiController.ControllerType.Human && players[i].controllerID == controller)
                {
                    old = players[i];
                    old.controlType = CorgiController.ControllerType.AI;
                    old.controllerID = -1;
                    break;
                }
            }
        }

        for (int i = 0; i < players.Length; i++)
        {
            if (players[i].teamID == team)
            {
                if (players[i].controlType == CorgiController.ControllerType.AI && old != players[i])
                {
                    players[i].controlType = CorgiController.ControllerType.Human;
                    players[i].controllerID = controller;
                    break;
                }
            }
        }
    }

    public void OnScored(int team)
    {
        if (state == MatchState.Playing || state == MatchState.Overtime)
        {
            lastScoredTeam = team;
            teamScores[team]++;
            // In overtime the first goal ends the match at once; otherwise it moves to the goal
            // pause.
            state = (state == MatchState.Overtime) ? MatchState.GameEnd : MatchState.GoalScored;
        }
    }

    public void Reset()
    {
        // Reset all corgis, positions, velocities, etc etc.
        ball.transform.position = new Vector3(0f, 4f, 0f);
        ball.rigidbody.velocity = Vector3.zero;
        ball.rigidbody.angularVelocity = Vector3.zero;
        ball.rigidbody.isKinematic = true;

        for (int i = 0; i < players.Length; i++)
        {
            if (players[i].teamID == 0)
            {
                // i % 3 spreads players to x = -2, 0, 2; that only lines up if each team has three
                // entries in matching array positions.
                players[i].root.transform.position = new Vector3((-1 + i % 3) * 2, 0.5f, -4f);
                players[i].root.transform.rotation = Quaternion.Euler(180f, 90f, 0f);
            }
            else
            {
                players[i].root.transform.position = new Vector3((-1 + i % 3) * 2, 0.5f, 4f);
                players[i].root.transform.rotation = Quaternion.Euler(0f, 90f, 180f);
            }

            players[i].Reset();
        }

        // Sending the state to Starting runs the countdown again; the ball stays kinematic until
        // StartGame.
        state = MatchState.Starting;
    }

    public void StartGame()
    {
        // After a tie at full time isOvertime stays true, so every restart afterwards goes back
        // into Overtime.
        state = isOvertime ? MatchState.Overtime : MatchState.Playing;

        // Atta-ball!
        ball.rigidbody.isKinematic = false;
    }

    public string winnerTeam
    {
        get
        {
            int winner = -1;
            int max = -1;

            // Ties go to team 0, since only a strictly higher score replaces the leader; starting
            // max at -1 makes team 0 count even at zero goals.
            for (int i = 0; i < 2; i++)
            {
                if (teamScores[i] > max)
                {
                    winner = i;
                    max = teamScores[i];
                }
            }

            if (winner < 0)
                return string.Empty;

            return Gardador.Toolkit.Utils.Singleton<TeamManager>.Instance.teams[winner].name;
        }
    }

    IEnumerator ShowGo()
    {
        startCountdownState = "GO!";
        yield return new WaitForSecondsRealtime(1f);
        startCountdownState = string.Empty;
    }

    // Match flows
    IEnumerator StateUpdate()
    {
        while (true)
        {
            switch (state)
            {
                case MatchState.Starting:

                    // We want a 3-2-1, so we have to display text on a timed delay
                    // The delay was moved into this loop rather than adding numerous enumerators
                    for (int i = 3; i > 0; i--)
                    {
                        // The text is rebuilt each step; in overtime it reads for example
                        // "OVERTIME!\n3".
                        if (isOvertime)
                        {
                            startCountdownState = "OVERTIME!\n";
                        }
                        else
                        {
                            startCountdownState = string.Empty;
                        }
                        startCountdownState += i.ToString("0");
                        
                        AudioManager.Play(AudioCategories.Game, 1, transform.position, 0.25f, 0.85f, 0f);

                        // Realtime waits let the countdown run whatever the timeScale.
                        yield return new WaitForSecondsRealtime(1f);
                    }

                    // Now display the GO text, and after the text is gone, break into the next wave
                    StartCoroutine(ShowGo());
                    AudioManager.Play(AudioCategories.Game, 0, transform.position, 0.5f, 1f, 0f);
                    StartGame();

                    yield return null;
                    break;

                case MatchState.Playing:
                    // Timer calculations
                    matchTime -= Time.deltaTime;

                    // Only Playing counts down; Overtime has no timer and ends on the next goal.
                    if (matchTime <= 0f)
                    {
                        AudioManager.Play(AudioCategories.Game, 0, transform.position, 1f, 1f, 1f);

                        if (teamScores[0] == teamScores[1])
                        {
                            // It's a tie, begin sudden death
                            isOvertime = true;
                            // Reset sends the state to Starting, and the countdown that follows
                            // uses isOvertime to enter Overtime.
                            Reset();
                        }
                        else
                        {
                            // Otherwise, END OF GAME
                            state = MatchState.GameEnd;
                        }
                    }

                    break;

                case MatchState.GoalScored:

                    // If the timer is still counting, reset the positions, and go back to playing
                    if (matchTime > 0f)
                    {
                        // The ball stays free for this real-time pause until Reset makes it
                        // kinematic again.
                        yield return new WaitForSecondsRealtime(2f);
                        Reset();
                    }
                    else
                    {
                        // Otherwise, end the match
                        state = MatchState.GameEnd;
                    }

                    break;

                case MatchState.Overtime:

                    // If a goal has been scored, move into GameEnd
                    if (teamScores[0] != teamScores[1])
                    {
                        state = MatchState.GameEnd;
                    }
                    yield return null;
                    break;

                case MatchState.GameEnd:
                    // The game is set over once and the match flow ends here, so a later CleanUp
                    // keeps its None state.
                    Game.Instance.gameState = Game.GameState.GameOver;
                    yield break;
            }

            yield return null;
        }
    }
}
