/*
 * Mutable per-sound playback state, created by AudioClipScript and read and updated by
 * AudioManagerScript: _clipsShuffle holds the clips left in the current shuffle round and
 * _clipIndex the next Sequence position.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelsaRix
{
    public class AudioModel
    {
        public AudioSource _source;
        public List<AudioClip> _clips;
        public List<AudioClip> _clipsShuffle;
        public AudioManagerScript.PlayMode _playMode;
        public bool _vibrate;
        public int _clipIndex;


        public AudioModel(AudioSource audioSource, List<AudioClip> audioClips, bool shouldVibrate, AudioManagerScript.PlayMode playMode)
        {
            _source = audioSource;
            _clips = audioClips;
            _vibrate = shouldVibrate;
            _playMode = playMode;
            _clipsShuffle = new List<AudioClip>();
            _clipIndex = 0;
        }
    }
}
