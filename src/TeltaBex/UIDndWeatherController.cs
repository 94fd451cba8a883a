/*
 * Switches the scene's weather among none, fog, rain and snow. There are two sets of fog, rain and
 * snow effects, one for third-party streaming and one for the green screen.
 * DndConfig.IS_THIRD_PARTY_STREAMING selects the set and decides which camera renders the
 * WeatherEffects layer. currentWeather records the last requested value.
 */
using UnityEngine;
using AkilliMum.Standard.D2WeatherEffects;

namespace TeltaBex {
  public class UIDndWeatherController : MonoBehaviour {
    #region PUBLIC_VARS
    public static UIDndWeatherController instance;
    public Camera mainCamera;
    public D2FogsSprite thirdPartyFogEffect;
    public D2RainsPE thirdPartyrainEffect;
    public D2SnowsPE thirdPartysnowEffect;
    public D2FogsSprite greenScreenFogEffect;
    public D2RainsPE greenScreenrainEffect;
    public D2SnowsPE greenScreensnowEffect;
    public GameObject fogSprite;
    public string currentWeather;
    #endregion

    #region PRIVATE_VARS

    #endregion

    #region UNITY_CALLBACKS

    // Use this for initialization
    void Start() {
      instance = this;
    }
    #endregion

    #region PUBLIC_METHODS
    /// <summary>
    /// Disables both effect sets and the fog sprite, whichever mode is active.
    /// </summary>
    public void turnOffAllWeather() {
      thirdPartyFogEffect.enabled = false;
      fogSprite.SetActive(false);
      thirdPartyrainEffect.enabled = false;
      thirdPartysnowEffect.enabled = false;

      greenScreenFogEffect.enabled = false;
      greenScreenrainEffect.enabled = false;
      greenScreensnowEffect.enabled = false;
    }

    public void onSelectWeather(string weather) {
      if (DndConfig.IS_THIRD_PARTY_STREAMING) {
        // Adds the WeatherEffects layer bit to the main camera's culling mask and hides the game
        // camera; the else branch clears the bit and shows the game camera instead.
        mainCamera.cullingMask |= (1 << LayerMask.NameToLayer("WeatherEffects"));
        UIDndCameraController.instance.gameCamera.gameObject.SetActive(false);
      } else {
        mainCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("WeatherEffects"));
        UIDndCameraController.instance.gameCamera.gameObject.SetActive(true);
      }

      // The empty string turns off all weather. Any string other than "", "fog", "rain" or "snow"
      // changes only the camera setup above, yet is still stored in currentWeather.
      if (weather == "") {
        turnOffAllWeather();
      } else if (weather == "fog") {
        // Each weather enables one effect and disables the other two in the active set only; the
        // other set's effects are left as they were.
        if (DndConfig.IS_THIRD_PARTY_STREAMING) {
          thirdPartysnowEffect.enabled = false;
          thirdPartyrainEffect.enabled = false;
          thirdPartyFogEffect.enabled = true;
        } else {
          greenScreensnowEffect.enabled = false;
          greenScreenrainEffect.enabled = false;
          greenScreenFogEffect.enabled = true;
        }

        // The fog sprite is shared by both modes and is only switched on for fog.
        fogSprite.SetActive(true);
      } else if (weather == "rain") {
        fogSprite.SetActive(false);
        if (DndConfig.IS_THIRD_PARTY_STREAMING) {
          thirdPartyFogEffect.enabled = false;
          thirdPartysnowEffect.enabled = false;
          thirdPartyrainEffect.enabled = true;
        } else {
          greenScreenFogEffect.enabled = false;
          greenScreensnowEffect.enabled = false;
          greenScreenrainEffect.enabled = true;
        }

      } else if (weather == "snow") {
        fogSprite.SetActive(false);
        if (DndConfig.IS_THIRD_PARTY_STREAMING) {
          thirdPartyFogEffect.enabled = false;
          thirdPartyrainEffect.enabled = false;
          thirdPartysnowEffect.enabled = true;
        } else {
          greenScreenFogEffect.enabled = false;
          greenScreenrainEffect.enabled = false;
          greenScreensnowEffect.enabled = true;
        }
      }
      currentWeather = weather;
    }
    #endregion

    #region PRIVATE_METHODS

    #endregion

    #region DELEGATE_CALLBACKS

    #endregion

    #region UI_CALLBACKS

    #endregion

  }
}
