/*
 * Caches clips by key and plays them through two AudioSources that Awake adds to this object. The
 * first is a looping background source and the second an effect source. Only one clip at a time
 * plays on each.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BaseFramework
{
    /// <summary>Clips cached by name, one looped background source and one effect source.</summary>
    public class SoundManager : Manager
    {
        private Dictionary<string, AudioClip> sounds = new Dictionary<string, AudioClip>();
        private AudioSource backSource;
        private AudioSource effectSource;

        void Awake()
        {
            backSource = gameObject.AddComponent<AudioSource>();
            effectSource = gameObject.AddComponent<AudioSource>();
        }

        public void Add(string key, AudioClip value)
        {
            // The first clip stored under a key stays. A null clip is never cached, so a path that
            // Resources cannot load is tried again on every call.
            if (value == null || sounds.ContainsKey(key))
            {
                return;
            }
            sounds.Add(key, value);
        }

        public AudioClip Get(string key)
        {
            AudioClip clip;
            sounds.TryGetValue(key, out clip);
            return clip;
        }

        public AudioClip LoadAudioClip(string path)
        {
            AudioClip clip = Get(path);
            if (clip == null)
            {
                clip = Resources.Load(path, typeof(AudioClip)) as AudioClip;
                Add(path, clip);
            }
            return clip;
        }

        public void PlayBacksound(string name, bool canPlay)
        {
            if (!canPlay)
            {
                backSource.Stop();
                return;
            }
            // Looks only in the cache, so the clip must already have been added under this name;
            // otherwise the source gets a null clip.
            backSource.clip = Get(name);
            backSource.loop = true;
            backSource.Play();
        }

        public void Play(AudioClip clip, Vector3 position, bool canPlay)
        {
            if (!canPlay || clip == null)
            {
                return;
            }
            // Replacing the clip and calling Play cuts off any effect that is still playing.
            effectSource.clip = clip;
            effectSource.Play();
        }
    }
}
