/*
 * Loads a scene by name, replacing the current scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
public class ApplicationManager : MonoBehaviour {
    public void ChangeScene( string _sceneName) {
        SceneManager.LoadScene(_sceneName);
    }
}
