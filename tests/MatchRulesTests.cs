/*
 * Checks match rules, team switching, pausing and key configuration against the running game. Each
 * test boots the scenes with Host.Scenes.Start and advances frames before it reads Match, Game,
 * TeamSelection or KeyboardInput. The tests share global state through singletons, PlayerManager
 * slots and PlayerPrefs, so each one starts the scenes again rather than relying on an earlier
 * test. Most assertions set a state field directly and then call one method, so that each rule is
 * checked apart from the frame-by-frame flow that would normally reach that state.
 */
using System.Collections.Generic;
using System.Linq;
using Gardador.Toolkit.PlayerManagement;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Event = KeyboardInput.ConfigEventType;
using State = Match.MatchState;

public class MatchRulesTests
{
    [Fact]
    public void OnScoredCountsOnlyWhilePlayingAndTiesGoToTeam0()
    {
        Host.Scenes.Start();
        Engine.Frame();
        // The match objects exist only after a new game starts; the frames that follow let
        // Match.Instance appear before the test sets its state.
        Game.Instance.StartNewGame();
        Engine.Frames(3);
        Match match = Match.Instance;
        // Scoring is ignored in every state but Playing and Overtime: the state stays as it was
        // and the scores stay at 0–0.
        foreach (State state in new[] { State.Starting, State.GoalScored, State.GameEnd })
        {
            match.state = state;
            match.OnScored(1);
            Assert.Equal(state, match.state);
        }
        Assert.Equal(new[] { 0, 0 }, match.teamScores);
        // With 0–0 the winner is still reported as "Red", so a tie is given to team 0.
        Assert.Equal("Red", match.winnerTeam);

        match.state = State.Playing;
        // A goal for team 1 in Playing moves the match to GoalScored and records the scorer; at
        // 0–1 the leader becomes "Blue".
        match.OnScored(1);
        Assert.Equal(State.GoalScored, match.state);
        Assert.Equal(1, match.lastScoredTeam);
        Assert.Equal("Blue", match.winnerTeam);

        match.state = State.Overtime;
        // In Overtime the next goal ends the game; team 0 levels at 1–1, and the tie goes back to
        // "Red".
        match.OnScored(0);
        Assert.Equal(State.GameEnd, match.state);
        Assert.Equal(new[] { 1, 1 }, match.teamScores);
        Assert.Equal("Red", match.winnerTeam);
    }

    [Fact]
    public void ChangeTeamJoinsFromTheCentreAndGoesBackToIt()
    {
        Host.Scenes.Start();
        Engine.Frame();
        TeamSelection selection = Object.FindObjectsOfType<TeamSelection>().Single(s => s.playerID == 0);
        PlayerInfo player = PlayerManager.Instance.players[0];

        // A move of +2 and then +1 both leave the selection on team 1, so steps past team 1 do not
        // go further.
        selection.ChangeTeam(2);
        Assert.Equal(1, selection.teamID);
        selection.ChangeTeam(1);
        Assert.Equal(1, selection.teamID);
        // From team 1 a step of -1 lands on -1, and the player's own teamID and team 1's player
        // list follow it.
        selection.ChangeTeam(-1);
        Assert.Equal(-1, selection.teamID);
        Assert.Equal(-1, (int)player.teamID);
        Assert.Empty(TeamManager.Instance.teams[1].players);

        // Two more -1 steps end on team 0, with player 0 listed as team 0's only member.
        selection.ChangeTeam(-1);
        selection.ChangeTeam(-1);
        Assert.Equal(0, selection.teamID);
        Assert.Equal(0, (int)player.teamID);
        Assert.Equal(new[] { 0 }, TeamManager.Instance.teams[0].players);
    }

    [Fact]
    public void SetPauseActsOnlyFromPlayingOrPaused()
    {
        Host.Scenes.Start();
        Engine.Frame();
        // None and GameOver are the states outside Playing and Paused, and SetPause must leave
        // them, the time scale and the MainMenu screen as they were.
        foreach (Game.GameState state in new[] { Game.GameState.None, Game.GameState.GameOver })
        {
            Game.Instance.gameState = state;
            Game.Instance.SetPause();
            Assert.Equal(state, Game.Instance.gameState);
            Assert.Equal(1f, Time.timeScale);
            Assert.Contains(" screen MainMenu ", Host.Commands.Screen());
        }
    }

    [Fact]
    public void ConfigureKeysRefusesTheOtherPlayersKeyAndEscapeRestoresAll()
    {
        Host.Scenes.Start();
        Engine.Frame();
        KeyboardInput keyboard = Object.FindObjectOfType<KeyboardInput>();
        var events = new List<Event>();
        // Rebinding player 0's items in order; the callback records only the event type of each
        // step.
        KeyboardInput.ConfigureKeys(0, (e, map, item, keymap) => events.Add(e));
        GameTests.Press(KeyCode.J);
        GameTests.Press(KeyCode.K);
        // J and K bind the first two items, but UpArrow is refused as already bound, so the third
        // item keeps W.
        GameTests.Press(KeyCode.UpArrow);
        Assert.Equal(Event.KeyAlreadyBound, events.Last());
        Assert.Equal(KeyCode.K, keyboard.keymaps[0].items[1].key);
        Assert.Equal(KeyCode.W, keyboard.keymaps[0].items[2].key);

        Engine.Frames(61);
        // Escape cancels the whole session, so even the accepted J and K revert to the defaults.
        GameTests.Press(KeyCode.Escape);
        Assert.Equal(Event.ConfigCanceled, events.Last());
        Assert.Equal(new[] { KeyCode.A, KeyCode.D, KeyCode.W, KeyCode.S, KeyCode.LeftShift }, keyboard.keymaps[0].items.Select(i => i.key));
        // A cancelled session writes nothing to PlayerPrefs.
        Assert.False(PlayerPrefs.HasKey("gardador.keyboard.keyboardtest.0"));
    }

    [Fact]
    public void SavedKeyCodesAreReadBack()
    {
        Host.Scenes.Start();
        KeyboardInput keyboard = Object.FindObjectOfType<KeyboardInput>();
        KeyboardInput.SaveConfiguration();
        // The saved value holds one numeric entry per item of player 0's keymap, each followed by
        // '|'.
        Assert.Equal("97|100|119|115|304|", PlayerPrefs.GetString("gardador.keyboard.keyboardtest.0"));

        // Every key is blanked first, so the defaults seen afterwards can only have come from the
        // saved string.
        foreach (KeyboardInput.KeyMapItem item in keyboard.keymaps[0].items)
            item.key = KeyCode.None;
        KeyboardInput.LoadConfiguration();
        Assert.Equal(new[] { KeyCode.A, KeyCode.D, KeyCode.W, KeyCode.S, KeyCode.LeftShift }, keyboard.keymaps[0].items.Select(i => i.key));
    }
}
