/*
 * Builds an AudioSource from inspector settings and registers it with the audio manager. Start
 * routes the source to the first mixer group matching the audioBus name, wraps it with its clips
 * in an AudioModel and adds that under soundEnumID, so AudioManagerScript.Instance must already be
 * set by its Awake.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;

namespace WelsaRix
{
    public class AudioClipScript : MonoBehaviour
    {
        private AudioSource _source;
        public SoundIDEnum soundEnumID;

        public AudioManagerScript.PlayMode playMode;
        [Range(-80f, 0f)]
        public float volumeInDB;        
        public AudioManagerScript.AudioBUSEnum audioBus;
        public List<AudioClip> audioClipList;
        public bool vibrate = true;

        void Start()
        {
            CreateAudioSource();
            _source.outputAudioMixerGroup = AudioManagerScript.Instance.audioMixer.FindMatchingGroups(audioBus.ToString())[0];
            AudioModel audioModel = new AudioModel(_source, audioClipList, vibrate, playMode);
            AudioManagerScript.Instance.AddSource(soundEnumID, audioModel);
        }

        private void CreateAudioSource()
        {
            _source = gameObject.GetComponent<AudioSource>();
            if (_source == null)
            {
                _source = gameObject.AddComponent<AudioSource>();
            }

            // Converts decibels to linear gain, 10^(dB/20): -6 dB gives about 0.5 and 0 dB gives
            // 1, while anything below -79 becomes silence. The manager later keeps this as the
            // base volume.
            _source.volume = (volumeInDB < -79f) ? 0f : Mathf.Pow(10f, volumeInDB / 20f);

            if (audioClipList.Count > 0)
            {
                _source.clip = audioClipList[0];
            }

            _source.pitch = 1f;
            _source.priority = 128;
            _source.playOnAwake = false;
        }
    }
}
