using System.Collections.Generic;
using System.Linq;
using Gardador.Toolkit.Audio;
using Gardador.Toolkit.PlayerManagement;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Event = KeyboardInput.ConfigEventType;
using State = Match.MatchState;

public class GameTests
{
    // Joins player 0 to team 0 and player 1 to team 1, starts a game and runs it up to "GO!".
    internal static Match Kickoff()
    {
        // A sends player 0 to team 0 and RightArrow sends player 1 to team 1, as
        // LeftRightKeysJoinTeamsAndGoBackToTheCentre checks.
        Input.SetKeys(KeyCode.A, KeyCode.RightArrow);
        Engine.Frame();
        // Keys are released before the game starts, so no key is still held when the match begins.
        Input.SetKeys();
        Game.Instance.StartNewGame();
        // The 400-frame cap stops the wait even if play never starts; the assert below then fails
        // instead of the loop running forever.
        for (int i = 0; i < 400 && !(Match.Exists && Match.Instance.isPlaying); i++)
            Engine.Frame();
        // "GO!" is the last countdown text and is shown once play has begun.
        Assert.Equal("GO!", Match.Instance.startCountdownState);
        return Match.Instance;
    }

    // Holds the key for one frame, then releases it for one.
    internal static void Press(KeyCode key)
    {
        Input.SetKeys(key);
        Engine.Frame();
        Input.SetKeys();
        Engine.Frame();
    }

    static CorgiController Human(int controller)
    {
        // Single throws when no corgi or more than one matches, so a test also fails if a handover
        // leaves player slot 0 with no human corgi or with two.
        return Match.Instance.players.Single(c => c.controlType == CorgiController.ControllerType.Human && c.controllerID == controller);
    }

    static AudioClip Clip(int category)
    {
        // Because the stub's AudioSource.Play does nothing, tests detect a sound by finding a
        // source whose clip is this first clip of the category.
        return Object.FindObjectOfType<AudioManager>().categories[category].clips[0];
    }

    [Fact]
    public void TeamSetupPanelEditsTheTeam()
    {
        Host.Scenes.Start();
        // After one frame the panel for team 1 shows that team's name and colour.
        Engine.Frame();
        TeamSetupPanel panel = Object.FindObjectsOfType<TeamSetupPanel>().Single(p => p.team == 1);
        Assert.Equal("Blue", panel.teamNameInput.text);
        Assert.Equal(Color.blue, panel.teamColorPreview.color);

        // In the stub, setting these raises onValueChanged only when the value changes, and that
        // event is how the panel writes back to TeamManager.
        panel.teamNameInput.text = "Corgis";
        panel.colorSlider.value = 0.5f;

        Assert.Equal("Corgis", TeamManager.Instance.teams[1].name);
        // A team colour is stored as a position from 0 to 1 on colorGradient, not as a Color; 0.5
        // evaluates to green.
        Assert.Equal(0.5f, TeamManager.Instance.teams[1].color);
        Assert.Equal(TeamManager.Instance.colorGradient.Evaluate(0.5f), panel.teamColorPreview.color);
        Assert.Equal(Color.green, panel.teamColorPreview.color);
    }

    [Fact]
    public void LeftRightKeysJoinTeamsAndGoBackToTheCentre()
    {
        Host.Scenes.Start();
        Input.SetKeys(KeyCode.A, KeyCode.RightArrow);
        // Two frames with both keys held move each player onto a team and list them in that team's
        // players.
        Engine.Frames(2);
        PlayerInfo[] players = PlayerManager.Instance.players;
        Assert.Equal(0, (int)players[0].teamID);
        Assert.Equal(1, (int)players[1].teamID);
        Assert.Equal(new[] { 0 }, TeamManager.Instance.teams[0].players);
        Assert.Equal(new[] { 1 }, TeamManager.Instance.teams[1].players);

        // D and LeftArrow move each player back toward the centre, where a teamID of -1 means no
        // team and both team lists empty.
        Input.SetKeys(KeyCode.D, KeyCode.LeftArrow);
        Engine.Frame();
        Assert.Equal(-1, (int)players[0].teamID);
        Assert.Equal(-1, (int)players[1].teamID);
        Assert.Empty(TeamManager.Instance.teams[0].players);
        Assert.Empty(TeamManager.Instance.teams[1].players);
        Assert.All(Object.FindObjectsOfType<TeamSelection>(), s => Assert.Equal(-1, s.teamID));
    }

    [Fact]
    public void StartNewGameLoadsTheMatchAndPlays()
    {
        Host.Scenes.Start();
        Engine.Frame();
        Game.Instance.StartNewGame();
        Assert.Contains(" screen LoadingScreen ", Host.Commands.Screen());
        Assert.False(Match.Exists);

        Engine.Frames(2);
        Assert.True(Match.Exists);
        Assert.Contains(" screen GameHUD game Playing ", Host.Commands.Screen());
    }

    [Fact]
    public void KickoffGivesCorgisCountsDownAndReleasesTheBall()
    {
        Host.Scenes.Start();
        // Only D is held, so only player 0 joins a team (team 1) and player 1 stays without one.
        Input.SetKeys(KeyCode.D);
        Engine.Frame();
        Input.SetKeys();
        Game.Instance.StartNewGame();
        var shown = new List<string>();
        // A text is recorded only when it differs from the last one, so 3, 2, 1 and GO! each
        // appear once however many frames each lasts.
        for (int i = 0; i < 400 && !(Match.Exists && Match.Instance.isPlaying); i++)
        {
            Engine.Frame();
            string text = Match.Exists ? Match.Instance.startCountdownState : null;
            if (!string.IsNullOrEmpty(text) && (shown.Count == 0 || shown[shown.Count - 1] != text))
                shown.Add(text);
            // The ball stays kinematic during the countdown and is released only at GO!.
            if (text == "1")
                Assert.True(Match.Instance.ball.rigidbody.isKinematic);
        }

        Assert.Equal(new[] { "3", "2", "1", "GO!" }, shown);
        Assert.False(Match.Instance.ball.rigidbody.isKinematic);
        // Player 0 chose team 1; player 1 has no team and gets no corgi.
        CorgiController human = Match.Instance.players.Single(c => c.controlType == CorgiController.ControllerType.Human);
        Assert.Equal(1, human.teamID);
        Assert.Equal(0, human.controllerID);
    }

    [Fact]
    public void KeysMoveThePlayersCorgiRelativeToTheCameraAndSwitchHandsItOn()
    {
        Host.Scenes.Start();
        Kickoff();
        CorgiController corgi = Human(0);
        Assert.Equal(0, corgi.teamID);
        Rigidbody hip = corgi.root.GetComponent<Rigidbody>();
        // The camera's forward, flattened onto the ground and normalised, is the direction W
        // should move the corgi.
        Vector3 forward = CameraController.Instance.transform.forward;
        forward.y = 0f;
        forward.Normalize();
        // Example: forward (0, 0, 1) crossed with up (0, 1, 0) gives (-1, 0, 0), the left side in
        // Unity's axes.
        Vector3 left = Vector3.Cross(forward, Vector3.up);

        Vector3 from = corgi.root.position;
        Input.SetKeys(KeyCode.W);
        Engine.Frames(30);
        // A dot product above 0.95 means the path stays within about 18 degrees of forward.
        Assert.True(Vector3.Dot((corgi.root.position - from).normalized, forward) > 0.95f);

        // The weights of the last held frame push once more; after that the speed only falls.
        Input.SetKeys();
        Engine.Frame();
        float speed = hip.velocity.magnitude;
        for (int i = 0; i < 30; i++)
        {
            Engine.Frame();
            Assert.True(hip.velocity.magnitude <= speed);
            speed = hip.velocity.magnitude;
        }

        from = corgi.root.position;
        Input.SetKeys(KeyCode.A);
        Engine.Frames(30);
        Input.SetKeys();
        // The 0.8 bound allows about 37 degrees, which is looser than the forward check.
        Assert.True(Vector3.Dot((corgi.root.position - from).normalized, left) > 0.8f);
        // Team 0's marker is red and team 1's is blue, the same colours as the score overlay.
        Assert.Equal(Color.red, corgi.markerDiamond.material.color);
        Assert.Equal(Color.blue, Human(1).markerDiamond.material.color);

        // LeftShift hands control on: this corgi becomes AI with controller -1, and another team 0
        // corgi becomes human 0.
        Press(KeyCode.LeftShift);
        Assert.Equal(CorgiController.ControllerType.AI, corgi.controlType);
        Assert.Equal(-1, corgi.controllerID);
        Assert.NotSame(corgi, Human(0));
        Assert.Equal(0, Human(0).teamID);
    }

    [Fact]
    public void AICorgisLeaveTheirSpotsWhilePlaying()
    {
        Host.Scenes.Start();
        Match match = Kickoff();
        // Kickoff positions are recorded so movement over the next 60 frames can be measured for
        // each corgi.
        Vector3[] spots = match.players.Select(c => c.root.position).ToArray();
        Engine.Frames(60);
        for (int i = 0; i < spots.Length; i++)
        {
            float moved = Vector3.Distance(spots[i], match.players[i].root.position);
            // AI corgis must move more than 0.5, while human corgis with no keys held must stay
            // within 0.001.
            if (match.players[i].controlType == CorgiController.ControllerType.AI)
                Assert.True(moved > 0.5f, match.players[i].name + " stayed");
            else
                Assert.True(moved < 0.001f, match.players[i].name + " moved without keys");
        }
    }

    [Fact]
    public void BallInAGoalScoresForTheOtherTeamThenPositionsReset()
    {
        Host.Scenes.Start();
        Match match = Kickoff();
        // Each goal's material colour comes from the team colour of its teamID.
        foreach (Goal goal in match.goals)
            Assert.Equal(TeamManager.Instance.GetTeamColor(goal.teamID), goal.renderer.material.GetColor("_Color"));
        Vector3[] spots = match.players.Select(c => c.root.position).ToArray();
        Engine.Frames(30);

        // The ball is moved by a host command; a goal at z = 8 counts for team 0.
        Host.Commands.Run("ball 0 0.5 8", System.IO.TextWriter.Null);
        Engine.Frame();
        Assert.Equal(State.GoalScored, match.state);
        Assert.Equal(new[] { 1, 0 }, match.teamScores);

        // The goal pause lasts more than 100 frames and ends within 130, after which the countdown
        // starts again from "3".
        Engine.Frames(100);
        Assert.Equal(State.GoalScored, match.state);
        Engine.Frames(30);
        Assert.Equal(State.Starting, match.state);
        Assert.Equal("3", match.startCountdownState);
        // The reset puts the ball back above the centre at height 4, kinematic until GO!, and puts
        // each corgi back on its kickoff spot.
        Assert.Equal(new Vector3(0f, 4f, 0f), match.ball.transform.position);
        Assert.True(match.ball.rigidbody.isKinematic);
        for (int i = 0; i < spots.Length; i++)
            Assert.True(Vector3.Distance(spots[i], match.players[i].root.position) < 0.001f);
    }

    [Fact]
    public void TieAtFullTimeGivesOvertimeAndItsFirstGoalEndsTheGame()
    {
        Host.Scenes.Start();
        Match match = Kickoff();
        // With the score at 0 to 0, half a second left runs out within 35 frames and leads to an
        // overtime countdown, not to the end of the game.
        match.matchTime = 0.5f;
        Engine.Frames(35);
        Assert.Equal(State.Starting, match.state);
        Assert.Equal("OVERTIME!\n3", match.startCountdownState);
        for (int i = 0; i < 300 && match.state != State.Overtime; i++)
            Engine.Frame();
        Assert.Equal(State.Overtime, match.state);

        // A ball at z = -8 scores for team 1, and in overtime that first goal ends the game at 0
        // to 1.
        match.ball.transform.position = new Vector3(0f, 0.5f, -8f);
        Engine.Frames(3);
        Assert.Equal(State.GameEnd, match.state);
        Assert.Equal(new[] { 0, 1 }, match.teamScores);
        Assert.Equal(Game.GameState.GameOver, Game.Instance.gameState);
        Assert.Contains(" screen GameOverScreen ", Host.Commands.Screen());
    }

    [Fact]
    public void FullTimeWithoutATieEndsTheGame()
    {
        Host.Scenes.Start();
        Match match = Kickoff();
        // Team 1 is ahead when time runs out, so the game ends without overtime.
        match.teamScores[1] = 1;
        match.matchTime = 0.1f;
        Engine.Frames(10);
        Assert.Equal(State.GameEnd, match.state);
        Assert.Equal(Game.GameState.GameOver, Game.Instance.gameState);
        Assert.Contains(" screen GameOverScreen ", Host.Commands.Screen());
    }

    [Fact]
    public void ScoreOverlayShowsTimeScoresColoursAndCaptions()
    {
        Host.Scenes.Start();
        Match match = Kickoff();
        ScoreOverlay overlay = Object.FindObjectOfType<ScoreOverlay>();
        // Time under 10 shows one decimal (9.46 gives "9.5"), while 12.7 is rounded to the whole
        // number "13".
        match.matchTime = 9.46f;
        Engine.Frame();
        Assert.Equal("9.5", overlay.timeView.text);
        match.matchTime = 12.7f;
        Engine.Frame();
        Assert.Equal("13", overlay.timeView.text);
        // Overtime replaces the clock with "OT".
        match.state = State.Overtime;
        Engine.Frame();
        Assert.Equal("OT", overlay.timeView.text);
        // Back to Playing so that the goal below can score.
        match.state = State.Playing;
        Assert.Equal(Color.red, overlay.team0Color.color);
        Assert.Equal(Color.blue, overlay.team1Color.color);

        match.ball.transform.position = new Vector3(0f, 0.5f, 8f);
        Engine.Frames(2);
        Assert.Equal("1", overlay.team0Score.text);
        Assert.Equal("0", overlay.team1Score.text);
        Assert.Equal("Red SCORED!", overlay.overlayCaption.text);
        Assert.Equal(Color.red, overlay.overlayCaption.color);

        // Team 0 scored last but team 1 wins; then a tie goes to team 0 though team 1 scored last.
        match.teamScores[1] = 2;
        match.state = State.GameEnd;
        Engine.Frame();
        Assert.Equal("2", overlay.team1Score.text);
        Assert.Equal("Blue WINS!", overlay.overlayCaption.text);
        Assert.Equal(Color.blue, overlay.overlayCaption.color);
        match.teamScores[0] = 2;
        // lastScoredTeam is set to team 1 so the tie case shows that the caption ignores the last
        // scorer.
        match.lastScoredTeam = 1;
        Engine.Frame();
        Assert.Equal("Red WINS!", overlay.overlayCaption.text);
        Assert.Equal(Color.red, overlay.overlayCaption.color);
    }

    [Fact]
    public void POrEscapePausesAndResumes()
    {
        Host.Scenes.Start();
        Match match = Kickoff();
        foreach (KeyCode key in new[] { KeyCode.P, KeyCode.Escape })
        {
            Press(key);
            // A pause sets timeScale to 0, and the 30 paused frames below must leave matchTime
            // unchanged.
            Assert.Equal(0f, Time.timeScale);
            Assert.Contains(" screen PauseMenu game Paused ", Host.Commands.Screen());
            float left = match.matchTime;
            Engine.Frames(30);
            Assert.Equal(left, match.matchTime);

            Press(key);
            Assert.Equal(1f, Time.timeScale);
            Assert.Contains(" screen GameHUD game Playing ", Host.Commands.Screen());
        }
    }

    [Fact]
    public void GEndsPlayAgainRestartsExitToMenuCleansUp()
    {
        Host.Scenes.Start();
        Kickoff();
        // G ends the game at once and shows the game-over screen.
        Press(KeyCode.G);
        Assert.Contains(" screen GameOverScreen game GameOver ", Host.Commands.Screen());

        Game.Instance.PlayAgain();
        Assert.Contains(" screen LoadingScreen ", Host.Commands.Screen());
        // 250 frames are enough for the reload and the full countdown before play.
        Engine.Frames(250);
        Assert.Contains(" screen GameHUD game Playing match Playing", Host.Commands.Screen());

        Game.Instance.ExitToMenu();
        Engine.Frame();
        // Exiting leaves no corgis, ball or score overlay behind.
        Assert.Contains(" screen MainMenu game None match -", Host.Commands.Screen());
        Assert.Empty(Object.FindObjectsOfType<CorgiController>());
        Assert.Empty(Object.FindObjectsOfType<Ball>());
        Assert.Empty(Object.FindObjectsOfType<ScoreOverlay>());
    }

    [Fact]
    public void ExitToMenuAfterFullTimeLetsANewGameStart()
    {
        Host.Scenes.Start();
        Match match = Kickoff();
        match.teamScores[1] = 1;
        match.matchTime = 0.1f;
        Engine.Frames(10);
        Assert.Equal(Game.GameState.GameOver, Game.Instance.gameState);

        // A game that ended on time must not block the next StartNewGame after a return to the
        // menu.
        Game.Instance.ExitToMenu();
        Engine.Frames(2);
        Game.Instance.StartNewGame();
        Engine.Frames(250);
        Assert.Contains(" screen GameHUD game Playing match Playing", Host.Commands.Screen());
    }

    [Fact]
    public void CameraFollowsTheBallAndTurnsInputToItsHeading()
    {
        Host.Scenes.Start();
        Match match = Kickoff();
        Transform camera = CameraController.Instance.transform;
        // The ball is placed at (-3, 4, 3); the camera must then settle at (3, 8, 3).
        match.ball.transform.position = new Vector3(-3f, 4f, 3f);
        Engine.Frames(60);
        Assert.True(Vector3.Distance(new Vector3(3f, 8f, 3f), camera.position) < 0.01f);
        // A dot product above 0.999 means the camera points at the ball to within about 2.6
        // degrees.
        Assert.True(Vector3.Dot(camera.forward, (match.ball.transform.position - camera.position).normalized) > 0.999f);

        Vector3 heading = camera.forward;
        heading.y = 0f;
        // TransformVector turns input forward into the camera's flattened heading, the same
        // direction the corgi test moves along.
        Assert.True(Vector3.Distance(heading.normalized, CameraController.Instance.TransformVector(Vector3.forward)) < 0.001f);
    }

    [Fact]
    public void ABallHitPlaysTheBallSoundAndEmitsParticles()
    {
        Host.Scenes.Start();
        Match match = Kickoff();
        AudioClip kick = Clip(AudioCategories.Ball);
        // Before any hit, no audio source holds the kick clip.
        Assert.DoesNotContain(Object.FindObjectsOfType<AudioSource>(), s => s.clip == kick);

        // Placing the ball on the human corgi's root makes a hit within three frames.
        match.ball.transform.position = Human(0).root.position;
        Engine.Frames(3);
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.clip == kick);
        // The hit emits between 5 and 14 particles, both ends included.
        Assert.InRange(match.ball.hitParticles.particleCount, 5, 14);
    }

    [Fact]
    public void CorgisBark()
    {
        Host.Scenes.Start();
        Kickoff();
        AudioClip bark = Clip(AudioCategories.Dog);
        bool barked = false;
        // Barking is checked for up to 300 frames, and the loop stops at the first source found
        // holding the bark clip.
        for (int i = 0; i < 300 && !barked; i++)
        {
            Engine.Frame();
            barked = Object.FindObjectsOfType<AudioSource>().Any(s => s.clip == bark);
        }
        Assert.True(barked);
    }

    [Fact]
    public void KeysAreReadPerPlayerAndAction()
    {
        Host.Scenes.Start();
        Input.SetKeys(KeyCode.W, KeyCode.LeftArrow);
        Engine.Frame();
        // On the first held frame the key is down; player 0's W maps to Forward and player 1's
        // LeftArrow maps to Left, and neither key counts for the other player.
        Assert.True(KeyboardInput.GetKeyDown(0, KeyboardMap.Forward));
        Assert.True(KeyboardInput.GetKey(1, KeyboardMap.Left));
        Assert.False(KeyboardInput.GetKey(1, KeyboardMap.Forward));
        Assert.False(KeyboardInput.GetKey(0, KeyboardMap.Left));
        // On the second held frame the key is still held but no longer counts as down.
        Engine.Frame();
        Assert.True(KeyboardInput.GetKey(0, KeyboardMap.Forward));
        Assert.False(KeyboardInput.GetKeyDown(0, KeyboardMap.Forward));
        Input.SetKeys();
        Engine.Frame();
        // On the frame after release the key is up and no longer held.
        Assert.True(KeyboardInput.GetKeyUp(0, KeyboardMap.Forward));
        Assert.False(KeyboardInput.GetKey(0, KeyboardMap.Forward));
    }

    [Fact]
    public void ConfigureKeysRebindsKeyByKeyAndSaves()
    {
        Host.Scenes.Start();
        Engine.Frame();
        var events = new List<Event>();
        // The callback records only the event type, one event per step of the rebinding.
        KeyboardInput.ConfigureKeys(0, (e, map, item, keymap) => events.Add(e));
        KeyCode[] keys = { KeyCode.J, KeyCode.K, KeyCode.L, KeyCode.I, KeyCode.U };
        foreach (KeyCode key in keys)
            Press(key);
        // Two extra frames let the configuration finish and save.
        Engine.Frames(2);

        var expected = new List<Event> { Event.ConfigStart };
        foreach (KeyCode key in keys)
            expected.AddRange(new[] { Event.KeyQueryBegin, Event.KeySet });
        expected.Add(Event.ConfigFinished);
        Assert.Equal(expected, events);
        Assert.Equal(keys, Object.FindObjectOfType<KeyboardInput>().keymaps[0].items.Select(i => i.key));
        // Each key is saved as its KeyCode number followed by "|", in action order.
        Assert.Equal("106|107|108|105|117|", PlayerPrefs.GetString("gardador.keyboard.keyboardtest.0"));
    }

    [Fact]
    public void UpdateKeymapDataFollowsTheActionList()
    {
        Host.Scenes.Start();
        KeyboardInput keyboard = Object.FindObjectOfType<KeyboardInput>();
        keyboard.actions = new List<string> { "Forward", "Jump", "Left" };
        // The items are rebuilt to follow the action list; "Jump" has no default key, so it gets
        // KeyCode.None on both maps.
        keyboard.UpdateKeymapData();
        Assert.All(keyboard.keymaps, map => Assert.Equal(keyboard.actions, map.items.Select(i => i.actionName)));
        Assert.Equal(new[] { KeyCode.W, KeyCode.None, KeyCode.A }, keyboard.keymaps[0].items.Select(i => i.key));
        Assert.Equal(new[] { KeyCode.UpArrow, KeyCode.None, KeyCode.LeftArrow }, keyboard.keymaps[1].items.Select(i => i.key));
        // The second map is named after player 2, although it has index 1.
        Assert.Equal("Player 2", keyboard.keymaps[1].name);

        // Keys saved before an action was added load into the items they cover; the new one keeps its key.
        KeyboardInput.SaveConfiguration();
        keyboard.actions.Add("Kick");
        keyboard.UpdateKeymapData();
        KeyboardInput.LoadConfiguration();
        Assert.Equal(new[] { KeyCode.W, KeyCode.None, KeyCode.A, KeyCode.None }, keyboard.keymaps[0].items.Select(i => i.key));
    }

    [Fact]
    public void PlatformDependentKeepsOnlyStandaloneObjects()
    {
        Host.Scenes.Start();
        PlatformDependent exit = Object.FindObjectOfType<PlatformDependent>();
        // This object is marked as not for standalone, unlike the one already in the scene.
        PlatformDependent web = new GameObject("WebOnly").AddComponent<PlatformDependent>();
        web.standalone = false;
        Engine.Frames(2);
        // Within two frames only the object marked for standalone stays active.
        Assert.True(exit.gameObject.activeSelf);
        Assert.False(web.gameObject.activeSelf);
    }

    [Fact]
    public void AGoalWithoutAMatchMakesNoMatch()
    {
        Host.Scenes.Start();
        // A Goal with a collider and renderer is built outside any match, and ten frames later no
        // Match has been created.
        Goal goal = new GameObject("Goal", typeof(BoxCollider)).AddComponent<Goal>();
        goal.renderer = goal.gameObject.AddComponent<Renderer>();
        goal.renderer.material = new Material(Shader.Find("Goal"));
        Engine.Frames(10);
        Assert.False(Match.Exists);
        Assert.Empty(Object.FindObjectsOfType<Match>());
    }

    [Fact]
    public void AfterPlayAgainGoalsScoreInTheNewMatch()
    {
        Host.Scenes.Start();
        Match old = Kickoff();
        Game.Instance.PlayAgain();
        Engine.Frames(250);
        Match match = Match.Instance;
        // The == operator is used rather than Assert.Null because a destroyed Unity object
        // compares equal to null even though its reference is not null.
        Assert.True(old == null);
        Assert.Same(Object.FindObjectOfType<Match>(), match);
        Assert.Equal(State.Playing, match.state);

        // The scores here must come from the new match, not from the destroyed one.
        match.ball.transform.position = new Vector3(0f, 0.5f, 8f);
        Engine.Frame();
        Assert.Equal(new[] { 1, 0 }, match.teamScores);
    }
}
