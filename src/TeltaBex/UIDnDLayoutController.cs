/*
 * Switches the game UI between an in-app windowed layout and a transparent toolbar layout for both
 * the DM and player views. changeToWindowedMode does the switching. Windowed mode sets both
 * canvases to screen-space overlay and clears DndConfig.IS_TRANSPARENT_WINDOW. Toolbar mode is
 * refused while a 2D or 3D map is active; otherwise it resizes the screen, sets the canvases to
 * camera space and sets the flag. Toolbar changes run in coroutines that wait for frame ends, so
 * each UI change settles before the next step.
 */
using System; using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TeltaBex {
  public class UIDndLayoutController : MonoBehaviour {

    //-----------------------------------
    // Singleton
    //-----------------------------------
    public static UIDndLayoutController instance;

    public GameObject mainCamera;
    public GridManager gridManager;
    public GameObject mainMenuCanvas;
    public TransparentWindow transparentWindow;

    // text warnings for when user switch to toolbar/window layout
    public GameObject dmToolbarTextWarning;
    public GameObject playerToolbarTextWarning;

    public GameObject cameraUI;

    [Header("Player")]
    public GameObject playerGameToolbarInApp;
    public GameObject inAppPlayerMapWindow;
    public GameObject thirdPartyPlayerMapWindow;
    public GameObject playerGameToolbar;
    public GameObject playerToolbarPinWindow;

    // borders which is a seperate panel here so that it can play animations outside of safe area panels
    public Animator playerBorderFrameAnimator;
    public Animator dmBorderFrameAnimator;

    public Canvas playerGameCanvas;
    public Canvas dmCanvas;

    [Header("DM")]
    public GameObject dmGameToolbarInApp;
    public GameObject dmMapCanvas;
    public GameObject dmToolbar;
    public GameObject dmToolbarPinWindow;

    [Header("Universal Toolbar")]
    public GameObject universalToolbar;
    // for toolbar
    public GameObject closeDMWindows;
    public RectTransform conferenceView;
    public Texture chatMsgTexture;
    public Texture cancelMsgTexture;

    void Start () {
      instance = this;
    }

    public void hidePlayerAndDmLayouts() {
      playerGameToolbarInApp.SetActive(false);
      inAppPlayerMapWindow.SetActive(false);
      thirdPartyPlayerMapWindow.SetActive(false);
      playerGameToolbar.SetActive(false);
      playerToolbarPinWindow.SetActive(false);

      dmGameToolbarInApp.SetActive(false);
      dmMapCanvas.SetActive(false);
      dmToolbar.SetActive(false);
      dmToolbarPinWindow.SetActive(false);
    }

    public void showTransparentPlayerToolbar(bool isShow) {
      StartCoroutine(settingToolbar(isShow));
    }

    // https://forum.unity.com/threads/send-event-after-ui-refresh.510630/
    // give the app some time to refresh
    IEnumerator settingToolbar(bool isShow) {
      // Waiting one frame lets the preceding UI changes render before toolbars and cameras are
      // toggled.
      yield return new WaitForEndOfFrame();
      
      if (isShow) {
        Debug.Log("settingToolbar true");
        mainCamera.SetActive(false);

        playerGameToolbarInApp.SetActive(false);
        playerGameToolbar.SetActive(true);
        playerBorderFrameAnimator.gameObject.SetActive(true);

        dmGameToolbarInApp.SetActive(false);
        dmToolbar.SetActive(true);
        dmBorderFrameAnimator.gameObject.SetActive(true);

        // force aspect ratio in windows screen where the img keeps expanding
        SwitchCameraController.instance.forceAspectRatioSwitching(false);
        TransparentWindow.instance.setIsToolbarGameWindowOpen(false);

        // The main camera, switched off above, is turned back on one frame after the aspect
        // forcing is disabled.
        yield return new WaitForEndOfFrame();
        mainCamera.SetActive(true);
      } else {
        // dm doesn't have transparent switching between in-app and transparent window
        // screen switching between dm in-app games and playbuttonpanels is covered under gameactors
        if (UIDndGameController.instance.isDungeonMaster) {
          playerGameToolbarInApp.SetActive(false);
          dmToolbar.SetActive(false);
          dmGameToolbarInApp.SetActive(true);
        } else { // player
          dmGameToolbarInApp.SetActive(false);
          playerGameToolbar.SetActive(false);
          playerGameToolbarInApp.SetActive(true);
        }
      }
    }

    // native only feature: if map tool is visible, restore player window when job is finished
    public void showPlayerMoveWindow(bool isShow) {
      if (!isShow) {
        // Closing the move window returns to windowed mode without hiding the main menu.
        changeToWindowedMode(true, false);
      }
    }

    public void onTapChangeToWindowMode(bool isWindow) {
      changeToWindowedMode(isWindow);
    }

    public void changeToWindowedMode(bool isWindow, bool isExitMainMenu = false) {
      Debug.Log("changeToWindowedMode");
      if (isWindow) {
        closeDMWindows.SetActive(false);

        // For MacOS standalone
        cameraUI.SetActive(false);

        // Passing false makes settingToolbar restore the in-app toolbar for the current role.
        showTransparentPlayerToolbar(false);

        dmBorderFrameAnimator.gameObject.SetActive(false);

        playerGameCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        dmCanvas.renderMode = RenderMode.ScreenSpaceOverlay;

        // force aspect ratio in windows screen where the img keeps expanding
        SwitchCameraController.instance.forceAspectRatioSwitching(true);

        DndConfig.IS_TRANSPARENT_WINDOW = false;

        if (DndConfig.IS_THIRD_PARTY_STREAMING) {
          UIDndGameController.instance.showUniversalToolbarOnlyDice(true);
        }
      }
      else { // toolbar mode
        // While a map is shown, warnings appear instead; Invoke calls turnOffToolbarSwitchWarning
        // by name 2 seconds later to hide them.
        if (MapController.instance.is3DMap || MapController.instance.is2DMap) {
          dmToolbarTextWarning.SetActive(true);
          playerToolbarTextWarning.SetActive(true);
          Invoke("turnOffToolbarSwitchWarning", 2f);
        } else {
          // The coroutine runs up to its first yield right away, turning off aspect forcing and
          // setting the resolution; the canvas modes and flag below are set before its remaining
          // steps run.
          StartCoroutine(switchingToToolbar(isExitMainMenu));
          
          playerGameCanvas.renderMode = RenderMode.ScreenSpaceCamera;
          dmCanvas.renderMode = RenderMode.ScreenSpaceCamera;

          DndConfig.IS_TRANSPARENT_WINDOW = true;
          if (DndConfig.IS_THIRD_PARTY_STREAMING) {
            UIDndGameController.instance.showUniversalToolbarOnlyDice(false);
          }
        }
      }
    }

    IEnumerator switchingToToolbar(bool isExitMainMenu) {
      SwitchCameraController.instance.forceAspectRatioSwitching(false);
      // Fixed 1280×720 windowed resolution; the end-of-frame and half-second waits give the resize
      // time before the toolbars are shown.
      Screen.SetResolution(1280, 720, false);
      yield return new WaitForEndOfFrame();
      yield return new WaitForSeconds(.5f);

      if (isExitMainMenu) {
        mainMenuCanvas.SetActive(false);
      }
      // For MacOS standalone
      cameraUI.SetActive(true);

      // Starts settingToolbar, which itself waits a frame before showing both toolbars and border
      // frames.
      showTransparentPlayerToolbar(true);
      TransparentWindow.instance.setIsToolbarGameWindowOpen(false);

      yield return new WaitForEndOfFrame();
      // The camera window is shown one frame after the toolbar setup.
      UIDndGameController.instance.showCameraWindow();
    }

    // both dm and player text sits on each each layout
    private void turnOffToolbarSwitchWarning() {
      dmToolbarTextWarning.SetActive(false);
      playerToolbarTextWarning.SetActive(false);
    }

    //----------------------
    // yellow frame
    //----------------------
    // from the onTap, it's onClick
    public void onTapPlayerYellowFrame() {
      playerBorderFrameAnimator.Play("yellowFrameFadeIn", -1, 0f);
    }

    public void onTapDMYellowFrame() {
      dmBorderFrameAnimator.Play("yellowFrameFadeIn", -1, 0f);
    }

    public void showPinWindow(bool isShow) {
      // Only the current role's pin window is toggled; the other one is left as it is.
      if (UIDndGameController.instance.isDungeonMaster) {
        dmToolbarPinWindow.SetActive(isShow);
      } else {
        playerToolbarPinWindow.SetActive(isShow);
      }
    }

    ///	transparent window anchor moving
    // 0 is right, 1 is left, 2 is center
    public void onTapPinWindow(string angle) {
      // Strings map to anchor indices as left→1, right→0 and center→2; any other string does
      // nothing.
      if (angle == "left") {
        transparentWindow.switchWindowAnchor(1);
      } else if (angle == "right") {
        transparentWindow.switchWindowAnchor(0);
      } else if (angle == "center") {
        transparentWindow.switchWindowAnchor(2);
      }
    }
  }
}
