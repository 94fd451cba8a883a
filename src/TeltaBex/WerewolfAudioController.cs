/*
 * Plays the game's sounds: Start loads the thinking music as the background clip, which is played
 * or stopped with the night, while a howl plays after a random delay and the rooster plays at
 * once.
 */
using System;
using System.Collections;

using UnityEngine;

namespace TeltaBex
{
    public class WerewolfAudioController : MonoBehaviour
    {
        public static WerewolfAudioController instance;
        public AudioSource bgAudSource;
        public AudioSource sfxAudSource;
        public AudioClip thinkingMusic;
        public AudioClip howlSFX;
        public AudioClip roosterSFX;
        void Start()
        {
            instance = this;
            bgAudSource.clip = thinkingMusic;
        }

        public void enableNightMusic(bool isEnable)
        {
            if (isEnable)
            {
                bgAudSource.Play();
            }
            else
            {
                bgAudSource.Stop();
            }
        }

        public void playHowlSFX()
        {
            StartCoroutine(playingHowlSFX());
        }

        /// <summary>
        /// Waits a whole number of seconds from 8 to 24, because the int overload of Random.Range
        /// excludes its maximum, then plays the howl at a random volume from 0.1 to 0.5.
        /// </summary>
        IEnumerator playingHowlSFX()
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(8, 25));
            sfxAudSource.PlayOneShot(howlSFX, UnityEngine.Random.Range(0.1f, 0.5f));
        }

        public void playRoosterSFX()
        {
            sfxAudSource.PlayOneShot(roosterSFX, 1.0f);
        }
    }
}
