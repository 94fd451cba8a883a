/*
 * Shows and hides the splash screen in stages. The canvas is switched on in Awake, and the circle
 * transition is activated 0.75 seconds after it is requested. Hiding turns the background off at
 * once and the canvas one second later.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

namespace DorreRel {

public class SplashScreenController : MonoBehaviour {
    public static SplashScreenController instance;
    
    public GameObject circleTransition;
    public GameObject splashScreenBG;
    public GameObject splashScreenCanvas;

    public TextMeshProUGUI progressStatusText;

    void Awake() {
        this.splashScreenCanvas.SetActive(true);
    }
    
    void Start() {
        instance = this;
    }

    // show circle animated splash on top of background splash (loading background and 3d model)
    public void showCircleSplashScreen() {
        // Invoke looks the method up by its name string, so renaming showingCircleSplashScreen
        // breaks this delay without a compile error.
        Invoke("showingCircleSplashScreen", 0.75f);
    }

    void showingCircleSplashScreen() {
        circleTransition.SetActive(true);
    }

    public void hideSplashScreen() {
        this.splashScreenBG.SetActive(false);

        Invoke("hideSplashScreenCanvas", 1f);
    }

    void hideSplashScreenCanvas() {
        this.splashScreenCanvas.SetActive(false);
    }

    /* status loading label */

    public void setLoadingScreenStatus(string status) {
        this.progressStatusText.text = status;
    }
}

}
