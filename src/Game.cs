using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Gardador.Toolkit.Utils;
using Gardador.Toolkit.Audio;
using Gardador.Toolkit.Pooling;
using Gardador.Toolkit.UI;

public class Game : Singleton<Game>
{
    //ACTIONS (Have an action for each state)
    public delegate void OnGameStateChangedDelegate();
    public OnGameStateChangedDelegate OnInitializationStarted { get; set; }
    public OnGameStateChangedDelegate OnGameInitialized { get; set; }
    public OnGameStateChangedDelegate OnGameStarting { get; set; }
    public OnGameStateChangedDelegate OnGameOver { get; set; }
    public OnGameStateChangedDelegate OnGamePaused { get; set; }
    public OnGameStateChangedDelegate OnGameUnpaused { get; set; }
    
    //GAME STATE ENUM
    public enum GameState
    {
        None,
        Initializing,
        Ready,
        Playing,
        Paused,
        GameOver
    }
    //GAME STATE
    public GameState gameState;

    //START NEW GAME
    public void StartNewGame()
    {
        // Only a game in the None state can start, which keeps a second GameMain from running;
        // PlayAgain calls CleanUp first for this reason.
        if (gameState == GameState.None)
        {
            Singleton<MainMenu>.Instance.Show("LoadingScreen");
            StartCoroutine(GameMain());
        }
    }

    public void StartGame()
    {
        if (gameState == GameState.Ready)
        {
            gameState = GameState.Playing;
        }
    }

    //TOGGLE PAUSE
    public void SetPause()
    {
        switch (gameState) //Change state
        {
            case GameState.Playing: //We can pause only when playing
                // timeScale 0 stops deltaTime-based gameplay, while realtime waits and
                // unscaled-time code carry on.
                Time.timeScale = 0f; //Time get paused

                gameState = GameState.Paused;

                Singleton<MainMenu>.Instance.Show("PauseMenu");

                if (OnGamePaused != null) //Pause callback, so skills can handle animations
                {
                    OnGamePaused();
                }
                break;

            case GameState.Paused: //We can "unpause" only when paused
                if (OnGameUnpaused != null)
                {
                    OnGameUnpaused();
                }

                // The unpause callback runs before the state leaves Paused and before time
                // resumes.
                gameState = GameState.Playing;

                Singleton<MainMenu>.Instance.Show("GameHUD");
                Time.timeScale = 1f; //Time get un-paused
                break;
        }
    }

    public void CleanUp()
    {
        PoolDatabase.CleanUp(); //Return all projectiles to pool

        // Stops GameMain along with everything else on this object, which is why the state is set
        // by hand straight after.
        StopAllCoroutines(); //Stop all game processes coroutine

        gameState = GameState.None; //Set the game state to None
    }

    public void ExitToMenu()
    {
        CleanUp();
        Singleton<MainMenu>.Instance.HideAll(false);
        SceneManager.LoadScene(0); //Load main menu scene
        // LoadScene finishes on the next frame, so Show runs before the menu scene is actually in
        // place.
        Singleton<MainMenu>.Instance.Show("MainMenu");
    }

    public void PlayAgain()
    {
        CleanUp();
        StartNewGame();
    }
    //GAME MAIN
    IEnumerator GameMain()
    {
        yield return SceneManager.LoadSceneAsync(1); //Load new level asynchronously

        if (OnInitializationStarted != null)
        {
            OnInitializationStarted();
        }

        gameState = GameState.Initializing; //After init, set gameState to Initializing

        //After being initialized call...
        if (OnGameInitialized != null)
        {
            OnGameInitialized();
        }

        //Set State to ready.
        gameState = GameState.Ready;
        //Call "About to start" event
        if (OnGameStarting != null)
        {
            OnGameStarting();
        }

        //Finally, display the HUD
        Singleton<MainMenu>.Instance.Show("GameHUD");

        //Set the state to playing (player can now move around)
        gameState = GameState.Playing;

        #region UPDATE LOOP
        // Pause and the G key are handled only in this loop; leaving it for any other state fires
        // OnGameOver.
        while (gameState == GameState.Playing || gameState == GameState.Paused)
        {
            switch (gameState)
            {
                case GameState.Paused:
                    break;

                case GameState.Playing:
                    break;
            }

            if (Input.GetKeyDown(KeyCode.P) || Input.GetKeyDown(KeyCode.Escape))
            {
                SetPause();
            }

            if (Input.GetKeyDown(KeyCode.G))
            {
                
                gameState = GameState.GameOver;
            }

            yield return null; //Wait frame, COntinue update cycle
        }
        #endregion

        if (OnGameOver != null)
        {
            OnGameOver();
        }

        Singleton<MainMenu>.Instance.Show("GameOverScreen");

        // Keeps the coroutine alive until CleanUp or another caller leaves GameOver; CleanUp
        // usually stops it first.
        while (gameState == GameState.GameOver) //A callback will set the gameState back to "None" and load a new level
        {
            yield return null;
        }

        yield break;
    }
}
