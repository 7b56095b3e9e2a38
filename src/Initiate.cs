using UnityEngine;

public static class Initiate
{
    /// <summary>
    /// Performs a fade to a new scene.
    /// </summary>
    /// <param name="scene">The name of the scene to load.</param>
    /// <param name="col">The color to fade to.</param>
    /// <param name="damp">How quickly to fade to that color.</param>
    /// <param name="fade">Whether or not to fade.</param>
    public static void Fade( string scene, Color col, float damp, bool fade = false )
    {
        // Without fade, the scene loads at once and col and damp are ignored; callers here use
        // that default.
        if( fade )
        {
            // Create an object for the fader.
            GameObject init = new GameObject( );
            init.name = "Fader";
            init.AddComponent<Fader>( );

            Fader fader = init.GetComponent<Fader>( );

            fader.fadeDamp = damp;

            // Setup the scene transition values.
            fader.fadeScene = scene;
            fader.fadeColor = col;

            // Begin fading.
            fader.start = true;
        }
        else
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene( scene );
        }
    }
}
