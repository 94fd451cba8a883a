/*
 * Loads the scene whose name or path is passed in, replacing the current scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class nextScene : MonoBehaviour {
    public void NextScene(string lvl) {
        SceneManager.LoadScene(lvl);
    }
}
