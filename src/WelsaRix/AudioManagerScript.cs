/*
 * Keeps a registry of sounds keyed by SoundIDEnum, filled by AudioClipScript components through
 * AddSource, and plays them on request. Play looks up the AudioModel, may vibrate, picks a clip
 * according to the model's PlayMode and starts the source at its base volume times a factor; Stop
 * halts the source. The first instance to wake becomes Instance, and registration depends on that
 * Awake having run.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace WelsaRix
{
    public class AudioManagerScript : MonoBehaviour
    {
        private Dictionary<SoundIDEnum, AudioModel> audioSources;
        /// <summary>
        /// Volume each source had on its first play. Later plays scale from this value so factors
        /// don't compound: base 0.5 with factor 0.5 plays at 0.25, and a following factor of 1
        /// restores 0.5.
        /// </summary>
        private readonly Dictionary<AudioSource, float> baseVolumes = new Dictionary<AudioSource, float>();
        public enum PlayMode { First, Random, Shuffle, Sequence }
        public enum AudioBUSEnum { UI, MUSIC, VOICE, VIDEO }
        public AudioMixer audioMixer;
        public string newAssetName;

        public static AudioManagerScript Instance { get; private set; }
        public void ClearAssetName()
        {
            newAssetName = string.Empty;
        }
        public void Play(SoundIDEnum soundId, float volumeFactor = 1.0f)
        {
            AudioModel audioData = null;

            if (!audioSources.TryGetValue(soundId, out audioData))
            {
                Debug.Log("AudioManager: Sound " + soundId + " not found");
                return;
            }

            // Vibration comes before the clip check, so a sound with no clips can still vibrate;
            // SoundIDEnum.Vibrate is the one id whose empty clip list is not logged.
            if (audioData._vibrate)
            {
                Handheld.Vibrate();
            }

            if (audioData._clips.Count == 0)
            {
                if (soundId != SoundIDEnum.Vibrate)
                {
                    Debug.Log("AudioManager: Sound " + soundId + " have no audio clip");
                }  
                return;
            }

            Debug.Log("AudioManager: Play sound : " + soundId);

            // A single clip plays the same way in every mode.
            if (audioData._playMode == PlayMode.First || audioData._clips.Count == 1)
            {
                audioData._source.clip = audioData._clips[0];
                _Play(audioData._source, volumeFactor);
            }
            else
            {
                List<AudioClip> clips = audioData._clips;

                switch (audioData._playMode)
                {
                    case PlayMode.Random:

                        // Integer Random.Range excludes its upper bound, so any index from 0 to
                        // Count-1 can come out.
                        audioData._source.clip = clips[Random.Range(0, clips.Count)];
                        _Play(audioData._source, volumeFactor);
                        break;
                    case PlayMode.Shuffle:

                        // The shuffle bag refills with all clips once empty, and each pick is
                        // removed, so every clip plays once per round in random order.
                        if (audioData._clipsShuffle.Count == 0)
                        {
                            for (int i = 0; i < clips.Count; i++)
                            {
                                audioData._clipsShuffle.Add(clips.ElementAt(i));
                            }
                        }

                        int index = Random.Range(0, audioData._clipsShuffle.Count);
                        audioData._source.clip = audioData._clipsShuffle[index];
                        _Play(audioData._source, volumeFactor);
                        audioData._clipsShuffle.RemoveAt(index);
                        break;
                    case PlayMode.Sequence:

                        // The index wraps only on reaching Count and advances after playing: with
                        // three clips the order is 0, 1, 2, 0.
                        if (audioData._clipIndex == audioData._clips.Count)
                        {
                            audioData._clipIndex = 0;
                        }

                        audioData._source.clip = clips[audioData._clipIndex];
                        _Play(audioData._source, volumeFactor);
                        audioData._clipIndex++;
                        break;
                }
            }
        }

        public void Stop(SoundIDEnum soundId, LeanTweenType tweenType = LeanTweenType.linear)
        {
            AudioModel audioData = null;

            if (!audioSources.TryGetValue(soundId, out audioData))
            {
                Debug.Log("AudioManager: Sound " + soundId + " not found");
                return;
            }

            // Sounds with no clips are not stopped either.
            if (audioData._clips.Count == 0)
            {
                Debug.Log("AudioManager: Sound " + soundId + " have no audio clip");
                return;
            }
            Debug.Log("AudioManager: Stop sound : " + soundId);

            _Stop(audioData._source);
        }


        private void _Play(AudioSource source, float volumeFactor)
        {
            float baseVolume;
            if (!baseVolumes.TryGetValue(source, out baseVolume))
            {
                baseVolume = source.volume;
                baseVolumes[source] = baseVolume;
            }
            source.volume = baseVolume * volumeFactor;
            source.Play();
        }

        private void _Stop(AudioSource source)
        {
            source.Stop();
        }

        private void Awake()
        {
            // A later manager leaves Instance pointing at the first one and never creates its own
            // dictionary.
            if (Instance != null)
            {
                return;
            }

            Instance = this;

            if (audioSources != null)
            {
                audioSources.Clear();
            }

            audioSources = new Dictionary<SoundIDEnum, AudioModel>();
        }

        public void AddSource(SoundIDEnum soundId, AudioModel audioModel)
        {
            // None is skipped silently; a duplicate id logs an error and the first registration is
            // kept.
            if(soundId == SoundIDEnum.None)
            {
                return;
            }

            if (audioSources.ContainsKey(soundId))
            {
                Debug.LogError("AudioManager: Sound with id " + soundId + " already registered");
                return;
            }

            audioSources.Add(soundId, audioModel);
        }
    }
}
