// The part of Unity and of the game's scenes: creates the persistent objects and, when scene 1
// loads, the match. Missing art and sounds are blank placeholders.
using System.Collections.Generic;
using Gardador.Toolkit.Audio;
using Gardador.Toolkit.Data;
using Gardador.Toolkit.PlayerManagement;
using Gardador.Toolkit.Pooling;
using Gardador.Toolkit.UI;
using Golem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Builds the game's world without scene files: Start makes the objects that persist and hooks
    /// sceneLoaded, and that hook builds the match whenever build index 1 loads.
    /// </summary>
    public static class Scenes
    {
        // A fresh world with the persistent objects, on the main menu.
        public static void Start()
        {
            Engine.Reset();
            // Only build index 1 builds anything; loads of other scenes add nothing here.
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                if (scene.buildIndex == 1)
                    BuildMatch();
            };

            // Keep activates it only after its databases are set, so DataCore's Awake finds a
            // non-null array and indexes and starts the empty pool database.
            var dataCore = Make<DataCore>("DataCore");
            var pools = ScriptableObject.CreateInstance<PoolDatabase>();
            pools.data = new PoolDatabase.PoolInfo[0];
            dataCore.buildIdentifier = "host";
            dataCore.databases = new ScriptableObject[] { pools };
            Keep(dataCore);

            var audio = Make<AudioManager>("AudioManager");
            // Categories are addressed by position, so Ball is 0, Dog 1, Hit 2 and Game 3;
            // reordering them changes which sounds each id plays.
            audio.categories = new[]
            {
                Category("Ball", "Kick"),
                Category("Dog", "Bark"),
                Category("Hit"),
                Category("Game", "Whistle", "Beep")
            };
            Keep(audio);

            var keyboard = Make<KeyboardInput>("KeyboardInput");
            keyboard.actions = new List<string> { "Left", "Right", "Forward", "Back", "Switch" };
            // Keymap 0 is Player 1 and keymap 1 is Player 2; each key pairs with the action at the
            // same position, so Player 1's Switch is LeftShift.
            keyboard.keymaps = new List<KeyboardInput.KeyMap>
            {
                Keymap("Player 1", keyboard.actions, KeyCode.A, KeyCode.D, KeyCode.W, KeyCode.S, KeyCode.LeftShift),
                Keymap("Player 2", keyboard.actions, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.RightShift)
            };
            Keep(keyboard);

            var teams = Make<TeamManager>("TeamManager");
            teams.teams = new[] { new TeamManager.Team { name = "Red", color = 0f }, new TeamManager.Team { name = "Blue", color = 1f } };
            // The gradient puts red at 0, green at 0.5 and blue at 1, with the ends matching the
            // teams' starting color values 0 and 1.
            teams.colorGradient = new Gradient
            {
                colorKeys = new[] { new GradientColorKey(Color.red, 0f), new GradientColorKey(Color.green, 0.5f), new GradientColorKey(Color.blue, 1f) }
            };
            Keep(teams);

            // An unedited serialized array is empty; PlayerManager fills it at Start.
            var players = Make<PlayerManager>("PlayerManager");
            players.players = new PlayerInfo[0];
            Keep(players);

            Keep(Make<Game>("Game"));

            // The menu object stays inactive until Keep at the end of Start, so every panel,
            // selection and button under it wakes only then, with all its fields set.
            var menu = Make<MainMenu>("Menu");
            // Only the MainMenu screen starts shown; it has a RectTransform, so whatever Make
            // parents to it gets a RectTransform too.
            Transform main = Screen(menu, "MainMenu", true);
            for (int team = 0; team < 2; team++)
            {
                var panel = Make<TeamSetupPanel>("TeamSetupPanel " + team, main);
                panel.team = team;
                // Only team 0's panel has duplicate set.
                panel.duplicate = team == 0;
                panel.teamNameInput = Make<InputField>("Name", panel.transform);
                panel.colorSlider = Make<Slider>("Color", panel.transform);
                panel.teamColorPreview = Make<Image>("Preview", panel.transform);
                // These listeners are wired here by hand; the host's name and color commands
                // change these controls, and the listeners hand the new values to the panel.
                panel.teamNameInput.onValueChanged.AddListener(panel.OnTeamNameChanged);
                panel.colorSlider.onValueChanged.AddListener(panel.OnTeamColorChanged);
                Activate(panel.teamNameInput, panel.colorSlider, panel.teamColorPreview, panel);
            }
            for (int player = 0; player < 2; player++)
            {
                var selection = Make<TeamSelection>("TeamSelection " + player, main);
                selection.playerID = player;
                Activate(selection);
            }
            Activate(Make<PlatformDependent>("ExitButton", main));
            // The other screens are made hidden; their names are what Commands.Screen prints and
            // what MainMenu.Show looks for.
            foreach (string name in new[] { "LoadingScreen", "GameHUD", "PauseMenu", "GameOverScreen" })
                Screen(menu, name, false);
            Keep(menu);
        }

        /// <summary>
        /// Runs from the sceneLoaded hook; none of these objects goes through Keep.
        /// </summary>
        static void BuildMatch()
        {
            var ball = Make<Ball>("Ball");
            ball.rigidbody = ball.gameObject.AddComponent<Rigidbody>();
            ball.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.5f;
            ball.hitParticles = ball.gameObject.AddComponent<ParticleSystem>();
            Activate(ball);

            var goals = new Goal[2];
            for (int team = 0; team < 2; team++)
            {
                goals[team] = Make<Goal>("Goal " + team);
                goals[team].teamID = team;
                // Team 0's goal sits at z -8 and team 1's at z 8, each a 4 by 2 by 1 trigger one
                // unit up.
                goals[team].transform.position = new Vector3(0f, 1f, team == 0 ? -8f : 8f);
                var trigger = goals[team].gameObject.AddComponent<BoxCollider>();
                trigger.isTrigger = true;
                trigger.size = new Vector3(4f, 2f, 1f);
                goals[team].renderer = Renderer(goals[team].gameObject, "Goal");
                Activate(goals[team]);
            }

            var corgis = new CorgiController[6];
            // Integer division splits the six corgis into threes: indices 0 to 2 join team 0, and
            // 3 to 5 join team 1.
            for (int i = 0; i < corgis.Length; i++)
                corgis[i] = Corgi(i / 3, i);

            var camera = Make<CameraController>("Camera");
            camera.transform.position = new Vector3(6f, 8f, 0f);
            // From (6, 8, 0) the camera looks along (-6, -4, 0), down towards a point 4 above the
            // field's centre.
            camera.transform.rotation = Quaternion.LookRotation(new Vector3(0f, 4f, 0f) - camera.transform.position, Vector3.up);
            Activate(camera);

            var match = Make<Match>("Match");
            match.players = corgis;
            match.goals = goals;
            // Match is activated after its players and goals are set, and after the ball, goals,
            // corgis and camera are already active.
            Activate(match);

            var overlay = Make<ScoreOverlay>("ScoreOverlay");
            overlay.timeView = Make<Text>("Time", overlay.transform);
            overlay.team0Score = Make<Text>("Score 0", overlay.transform);
            overlay.team1Score = Make<Text>("Score 1", overlay.transform);
            overlay.overlayCaption = Make<Text>("Caption", overlay.transform);
            overlay.team0Color = Make<Image>("Color 0", overlay.transform);
            overlay.team1Color = Make<Image>("Color 1", overlay.transform);
            overlay.defaultColor = Color.white;
            // The overlay's own object comes last, after its texts and images.
            Activate(overlay.timeView, overlay.team0Score, overlay.team1Score, overlay.overlayCaption, overlay.team0Color, overlay.team1Color, overlay);
        }

        // A corgi: the controller and animator, the hip body with the spine under it, and a marker.
        static CorgiController Corgi(int team, int index)
        {
            var corgi = Make<CorgiController>("Corgi " + index);
            corgi.teamID = team;
            // Hip is the body: the rigidbody and collider go on it, and it becomes the corgi's
            // root, which Commands.Screen prints as the corgi's position.
            var hip = Make<GolemPart>("Hip", corgi.transform);
            hip.rigidbody = hip.gameObject.AddComponent<Rigidbody>();
            hip.rigidbody.drag = 3f;
            hip.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 1f);
            var spine = Make<GolemPart>("Spine", hip.transform);
            // The spine sits 0.25 above the hip and carries the corgi's renderer.
            spine.transform.localPosition = new Vector3(0f, 0.25f, 0f);
            corgi.root = hip.transform;
            corgi.renderer = Renderer(spine.gameObject, "Corgi");
            corgi.materials = new[] { new Material(Shader.Find("Corgi")) };
            var marker = new GameObject("Marker");
            // Passing false keeps the marker's local position at the corgi's origin.
            marker.transform.SetParent(corgi.transform, false);
            corgi.markerDiamond = Renderer(marker, "Marker");

            var animator = corgi.gameObject.AddComponent<GolemAnimator>();
            // The Sprint force names its part by the string Hip, the GameObject name given above;
            // Standup has no forces at all.
            animator.parts = new[] { hip, spine };
            animator.animations = new[]
            {
                new GolemAnimation { name = "Standup", forces = new GolemForce[0] },
                new GolemAnimation { name = "Sprint", forces = new[] { new GolemForce { part = "Hip", force = Vector3.forward * 12f, space = GolemAnimationForceSpace.External } } }
            };
            // The hip and spine are children of the still inactive corgi, so all three wake when
            // the corgi, activated last, becomes active.
            Activate(hip, spine, corgi);
            return corgi;
        }

        static Transform Screen(MainMenu menu, string name, bool shown)
        {
            // The screen gets a RectTransform so that Make gives whatever is parented to it a
            // RectTransform; it is hidden or shown before parenting.
            var screen = new GameObject(name, typeof(RectTransform));
            screen.SetActive(shown);
            screen.transform.SetParent(menu.transform, false);
            return screen.transform;
        }

        static AudioManager.AudioCategory Category(string name, params string[] clips)
        {
            // Each clip is a blank one of 22050 mono samples at 44100 Hz, so it lasts 0.5 s, and a
            // played sound's object is destroyed half a second later.
            var category = new AudioManager.AudioCategory { name = name, clips = new AudioClip[clips.Length] };
            for (int i = 0; i < clips.Length; i++)
                category.clips[i] = AudioClip.Create(clips[i], 22050, 1, 44100, false);
            return category;
        }

        static KeyboardInput.KeyMap Keymap(string name, List<string> actions, params KeyCode[] keys)
        {
            var map = new KeyboardInput.KeyMap { name = name, items = new List<KeyboardInput.KeyMapItem>() };
            // Pairs keys and actions by index, so keys must not outnumber actions; the five keys
            // given here match the five actions.
            for (int i = 0; i < keys.Length; i++)
                map.items.Add(new KeyboardInput.KeyMapItem { actionName = actions[i], key = keys[i] });
            return map;
        }

        static Renderer Renderer(GameObject go, string material)
        {
            var renderer = go.AddComponent<Renderer>();
            // Each call makes its own material, found by shader name.
            renderer.material = new Material(Shader.Find(material));
            return renderer;
        }

        // Objects are built inactive, as a scene's objects are loaded with their fields set before
        // Awake.
        static T Make<T>(string name, Transform parent = null) where T : Component
        {
            // A child of a RectTransform gets a RectTransform, as a panel's Name field does under
            // the main screen; a top-level object gets a plain Transform.
            var go = new GameObject(name, parent is RectTransform ? typeof(RectTransform) : typeof(Transform));
            // The object is deactivated before AddComponent; done the other way round, Awake would
            // run before the caller sets any field.
            go.SetActive(false);
            // Passing false keeps the local position values, now relative to the new parent.
            if (parent)
                go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        static void Activate(params Component[] components)
        {
            // Sets only activeSelf; an object under an inactive parent still waits for that
            // parent.
            foreach (Component c in components)
                c.gameObject.SetActive(true);
        }

        static void Keep(Component c)
        {
            // Marked to survive scene loads, so these objects outlive the load of scene 1 that
            // builds the match; each is activated after being marked.
            Object.DontDestroyOnLoad(c.gameObject);
            c.gameObject.SetActive(true);
        }
    }
}
