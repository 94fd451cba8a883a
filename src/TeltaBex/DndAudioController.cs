/*
 * Plays ambient audio on one AudioSource, which other code reaches through the static instance set
 * in Start. setAmbienceMusic takes a key: six known names map to built-in clips, an empty string
 * stops playback, and any other string is treated as a URL that a coroutine downloads as an mp3 or
 * wav clip. currentAmbientClip holds the last requested key and _currentAudioClip the built-in
 * clip in use, so repeated requests change nothing. Every volume handler writes the same source
 * volume.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

#pragma warning disable CS0618, CS0219, CS0414
namespace TeltaBex
{
  public class DndAudioController : MonoBehaviour
  {
    public static DndAudioController instance;
    public AudioSource ambienceAudSource;
    public string currentAmbientClip;
    public Slider playerVolumeSlider;
    public Slider playerToolbarVolumeSlider;
    public Slider dmVolumeSlider;
    public Slider dmToolbarVolumeSlider;

    [Header("Ambience")]
    public AudioClip caveAmbienceClip;
    public AudioClip harborAmbienceClip;
    public AudioClip hauntedForestAmbienceClip;
    public AudioClip swampAmbienceClip;
    public AudioClip tavernAmbienceClip;
    public AudioClip townAmbienceClip;



    AudioClip _currentAudioClip;
    AudioClip _audioClip;

    void Start()
    {
      // instance is assigned in Start, not Awake, so code reaching it from another object's Awake
      // may find it null.
      instance = this;
      
    }

    public void turnOffMusic()
    {
      // Clearing both fields lets the next setAmbienceMusic call with any key, including the
      // previous one, start playback again.
      _currentAudioClip = null;
      currentAmbientClip = "";
      ambienceAudSource.Stop();
    }

    /// <summary>
    /// Resets the source and all four sliders to 0.2. Setting a slider's value also raises that
    /// slider's onValueChanged event.
    /// </summary>
    public void resetVolumeLevel()
    {
      ambienceAudSource.volume = 0.2f;
      dmVolumeSlider.value = 0.2f;
      playerVolumeSlider.value = 0.2f;
      dmToolbarVolumeSlider.value = 0.2f;
      playerToolbarVolumeSlider.value = 0.2f;

    }

    public void onPlayerVolumeChange(float value)
    {
      ambienceAudSource.volume = value;
    }

    public void onDMVolumeChange(float value)
    {
      ambienceAudSource.volume = value;
    }
    public void setAmbienceMusic(string audioString)
    {
      // A repeated key returns at once, so a playing track is not restarted. The new key is stored
      // before the switch, and a pending download compares against it.
      if (currentAmbientClip == audioString)
        return;
      currentAmbientClip = audioString;

      // For a built-in name, the clip is swapped and played only if it differs from
      // _currentAudioClip. The else return only leaves the method early.
      switch (audioString)
      {
        case "cave":
          if (_currentAudioClip != caveAmbienceClip)
          {
            ambienceAudSource.clip = caveAmbienceClip;
            ambienceAudSource.Play();
            _currentAudioClip = caveAmbienceClip;
          }
          else return;
          break;
        case "harbor":
          if (_currentAudioClip != harborAmbienceClip)
          {
            ambienceAudSource.clip = harborAmbienceClip;
            ambienceAudSource.Play();
            _currentAudioClip = harborAmbienceClip;
          }
          else return;
          break;
        case "haunted forest":
          if (_currentAudioClip != hauntedForestAmbienceClip)
          {
            ambienceAudSource.clip = hauntedForestAmbienceClip;
            ambienceAudSource.Play();
            _currentAudioClip = hauntedForestAmbienceClip;
          }
          else return;
          break;
        case "swamp":
          if (_currentAudioClip != swampAmbienceClip)
          {
            ambienceAudSource.clip = swampAmbienceClip;
            ambienceAudSource.Play();
            _currentAudioClip = swampAmbienceClip;
          }
          else return;
          break;
        case "tavern":
          if (_currentAudioClip != tavernAmbienceClip)
          {
            ambienceAudSource.clip = tavernAmbienceClip;
            ambienceAudSource.Play();
            _currentAudioClip = tavernAmbienceClip;
          }
          else return;
          break;
        case "town":
          if (_currentAudioClip != townAmbienceClip)
          {
            ambienceAudSource.clip = townAmbienceClip;
            ambienceAudSource.Play();
            _currentAudioClip = townAmbienceClip;
          }
          else return;
          break;
        // An empty key reaches this case only when the previous key was not empty. An empty
        // previous key is caught by the check above.
        case "":
          turnOffMusic();
          break;
        // Any other key is treated as a URL. Clearing _currentAudioClip lets a later built-in name
        // play again, even if that clip was playing before the download.
        default:
          _currentAudioClip = null;
          StartCoroutine(PlayURLAudioClip(audioString));
          break;
      }
    }

    /// <summary>
    /// Chooses the AudioType from the last four characters of the URL, and the match is
    /// case-sensitive. For example, "song.mp3" gives ".mp3", but "song.WAV" gives ".WAV", which
    /// matches neither branch, so nothing plays. A key shorter than four characters makes Substring
    /// throw.
    /// </summary>
    IEnumerator PlayURLAudioClip(string urlIn)
    {
      string lastFourChars = "";
      lastFourChars = urlIn.Substring(urlIn.Length - 4);
      if(lastFourChars == ".mp3")
      {
        using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(urlIn, AudioType.MPEG))
        {
          yield return www.Send();

          // Network errors are only logged. On success, the clip plays only if currentAmbientClip
          // still equals this URL, so a key chosen during the download is not overridden.
          if (www.isNetworkError)
          {
            Debug.Log(www.error);
          }
          else if (currentAmbientClip == urlIn)
          {
            _audioClip = DownloadHandlerAudioClip.GetContent(www);
            ambienceAudSource.clip = _audioClip;
            ambienceAudSource.Play();
          }
        }
      }
      else if(lastFourChars == ".wav")
      {
        using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(urlIn, AudioType.WAV))
        {
          yield return www.Send();

          // This branch follows the same rule as the mp3 branch: log on error, and play only if
          // this URL is still the current key.
          if (www.isNetworkError)
          {
            Debug.Log(www.error);
          }
          else if (currentAmbientClip == urlIn)
          {
            _audioClip = DownloadHandlerAudioClip.GetContent(www);
            ambienceAudSource.clip = _audioClip;
            ambienceAudSource.Play();
          }
        }
      }
      
    }


  }
}
