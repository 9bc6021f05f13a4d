// The start: builds the scenes, then reads the commands from standard input, one a line, and
// prints the screen after each `frames`.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Holds the entry point: one screen is printed at start, and after that screens are printed
    /// only by the frames command.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Saves and preferences go under the system temp folder, in corgi-football/Data, so
            // every run of the host shares them.
            Application.dataPath = Path.Combine(Path.GetTempPath(), "corgi-football", "Data");
            // This line reads Application.dataPath, so it must stay after the line above; the
            // preferences file sits inside that Data folder.
            PlayerPrefs.filePath = Path.Combine(Application.dataPath, "PlayerPrefs.json");
            Scenes.Start();
            // One frame runs before the first screen, so setup that waits for Start, such as
            // PlayerManager filling its slots, already shows in it.
            Engine.Frame();
            Console.Write(Commands.Screen());
            string line;
            // Stops at the end of input or at a line reading quit, with spaces around it allowed;
            // every other line, blank ones too, goes to Commands.Run.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                Commands.Run(line, Console.Out);
        }
    }

    public static class Commands
    {
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>
        /// Splits on spaces only and collapses runs of them, so a tab stays inside a word; a blank
        /// line does nothing.
        /// </summary>
        public static void Run(string line, TextWriter output)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;
            // Missing words, unparsable or oversized numbers, and unknown names or indices all
            // surface as one of the four exceptions caught below and print bad command; any other
            // exception leaves Run.
            try
            {
                switch (words[0])
                {
                    case "keys":
                        // Every word after keys is a KeyCode name with case ignored: keys a
                        // leftshift passes A and LeftShift, and keys alone passes an empty array.
                        Input.SetKeys(words.Skip(1).Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k, true)).ToArray());
                        break;
                    case "frames":
                        // frames 30 runs thirty frames and then prints a single screen, not one
                        // per frame.
                        Engine.Frames(int.Parse(words[1], Invariant));
                        output.Write(Screen());
                        break;
                    case "click":
                        Click(words[1]);
                        break;
                    case "name":
                        // The rest of the line becomes the name, with single spaces between words:
                        // name 0 Red  Dogs sets Red Dogs.
                        Panel(words[1]).teamNameInput.text = string.Join(" ", words.Skip(2));
                        break;
                    case "color":
                        // Parsed with the invariant culture, so the decimal mark is always a
                        // point, as in color 1 0.25.
                        Panel(words[1]).colorSlider.value = float.Parse(words[2], Invariant);
                        break;
                    case "bind":
                        int player = int.Parse(words[1], Invariant);
                        // The player index must name an existing keymap: with the two keymaps
                        // Scenes builds, only 0 and 1 pass.
                        if (player < 0 || player >= UnityEngine.Object.FindObjectOfType<KeyboardInput>().keymaps.Count)
                            throw new ArgumentException(words[1]);
                        // The callback writes one bind line per event it receives; a negative item
                        // prints just the event and index, and any other item adds that keymap
                        // entry's action and key.
                        KeyboardInput.ConfigureKeys(player, (e, map, item, keymap) =>
                            output.WriteLine("bind {0} item {1}{2}", e, item, item < 0 ? string.Empty : " " + keymap.items[item].actionName + "=" + keymap.items[item].key));
                        break;
                    case "ball":
                        // With no match or no ball the command does nothing and its numbers are
                        // not even read, so ball on its own is accepted then.
                        if (Match.Exists && Match.Instance.ball)
                            Match.Instance.ball.transform.position = new Vector3(float.Parse(words[1], Invariant), float.Parse(words[2], Invariant), float.Parse(words[3], Invariant));
                        break;
                    default:
                        output.WriteLine("unknown command: " + words[0]);
                        break;
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is OverflowException)
            {
                // Echoes the whole line as typed.
                output.WriteLine("bad command: " + line);
            }
        }

        /// <summary>
        /// Button names are case-sensitive; any other name throws ArgumentException, which Run
        /// reports as bad command.
        /// </summary>
        static void Click(string button)
        {
            switch (button)
            {
                case "Play":
                    Game.Instance.StartNewGame();
                    break;
                case "Resume":
                    Game.Instance.SetPause();
                    break;
                case "Again":
                    Game.Instance.PlayAgain();
                    break;
                case "Menu":
                    Game.Instance.ExitToMenu();
                    break;
                default:
                    throw new ArgumentException(button);
            }
        }

        /// <summary>
        /// Finds the setup panel whose team field equals the parsed number; a number with no panel
        /// throws ArgumentException, so name 5 x prints bad command.
        /// </summary>
        static TeamSetupPanel Panel(string team)
        {
            int t = int.Parse(team, Invariant);
            TeamSetupPanel panel = UnityEngine.Object.FindObjectsOfType<TeamSetupPanel>().FirstOrDefault(p => p.team == t);
            if (!panel)
                throw new ArgumentException(team);
            return panel;
        }

        /// <summary>
        /// Builds the screen in a fixed order: a header line, both teams, each team selection, the
        /// HUD if present, the corgis and ball while a match exists, then the camera and the
        /// sounds.
        /// </summary>
        public static string Screen()
        {
            var s = new StringBuilder();
            var shown = UnityEngine.Object.FindObjectOfType<Gardador.Toolkit.UI.MainMenu>();
            string screen = string.Empty;
            // The last active child of the menu wins, so with only MainMenu active the header
            // shows screen MainMenu; with no menu or no active child it stays empty.
            for (int i = 0; shown && i < shown.transform.childCount; i++)
            {
                if (shown.transform.GetChild(i).gameObject.activeSelf)
                    screen = shown.transform.GetChild(i).name;
            }
            bool match = Match.Exists;
            // Without a Match, the match field prints a dash.
            s.AppendFormat(Invariant, "frame {0} screen {1} game {2} match {3}\n", Time.frameCount, screen, Game.Instance.gameState, match ? Match.Instance.state.ToString() : "-");
            // Reads exactly teams 0 and 1, the two that Scenes creates.
            for (int t = 0; t < 2; t++)
            {
                TeamManager.Team team = TeamManager.Instance.teams[t];
                // The stored color value is shown with two decimals, next to the color TeamManager
                // derives for that team.
                s.AppendFormat(Invariant, "team {0} \"{1}\" color {2:0.00} {3} players [{4}]\n", t, team.name, team.color, TeamManager.Instance.GetTeamColor(t), string.Join(",", team.players));
            }
            foreach (TeamSelection selection in UnityEngine.Object.FindObjectsOfType<TeamSelection>())
                s.AppendFormat(Invariant, "selection player {0} team {1} x {2:0.0}\n", selection.playerID, selection.teamID, selection.transform.localPosition.x);
            var overlay = UnityEngine.Object.FindObjectOfType<ScoreOverlay>();
            // The HUD exists only once the match scene is built; newlines in the caption are
            // escaped so the HUD stays on one line.
            if (overlay)
                s.AppendFormat(Invariant, "hud time {0} score {1}-{2} caption \"{3}\" {4}\n", overlay.timeView.text, overlay.team0Score.text, overlay.team1Score.text, overlay.overlayCaption.text.Replace("\n", "\\n"), overlay.overlayCaption.color);
            if (match)
            {
                foreach (CorgiController corgi in Match.Instance.players)
                    s.AppendFormat(Invariant, "{0} team {1} {2} {3} at {4}\n", corgi.name, corgi.teamID, corgi.controlType, corgi.controllerID, corgi.root.position);
                Ball ball = Match.Instance.ball;
                if (ball)
                    s.AppendFormat(Invariant, "ball at {0} particles {1}\n", ball.transform.position, ball.hitParticles.particleCount);
            }
            if (CameraController.Exists)
                s.AppendFormat(Invariant, "camera at {0}\n", CameraController.Instance.transform.position);
            // Lists the clip of every AudioSource present; AudioManager destroys each sound's
            // object when its clip ends, so a sound appears only while it plays, and a dash stands
            // for none.
            string[] sounds = UnityEngine.Object.FindObjectsOfType<AudioSource>().Select(a => a.clip.name).ToArray();
            s.AppendFormat(Invariant, "sounds {0}\n", sounds.Length > 0 ? string.Join(", ", sounds) : "-");
            return s.ToString();
        }
    }
}
