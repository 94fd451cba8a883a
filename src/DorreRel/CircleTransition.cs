/*
 * Forwards splash hiding to the shared SplashScreenController and switches its own object off when
 * pushFrameLoaded is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace DorreRel {

public class CircleTransition : MonoBehaviour {
    public void hideSplashScreen() {
        SplashScreenController.instance.hideSplashScreen();
    }

    public void pushFrameLoaded() {
        this.gameObject.SetActive(false);
    }
}
}
