using UnityEngine;

namespace Gardador.Toolkit.Audio
{
    /// <summary>
    /// Clips by category (AudioCategories' ids index categories). Each sound plays on its own
    /// GameObject, destroyed when the clip ends.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        [System.Serializable]
        public class AudioCategory
        {
            public string name;
            public AudioClip[] clips;
        }

        public AudioCategory[] categories;

        private static AudioManager instance;

        void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Plays a random clip of the category at full volume, fully 3D.
        /// </summary>
        public static AudioClip Play(int category, Vector3 position)
        {
            int count = instance.categories[category].clips.Length;
            return Play(category, UnityEngine.Random.Range(0, count), position, 1f, 1f, 1f);
        }

        public static AudioClip Play(int category, int clip, Vector3 position, float volume, float pitch, float spatialBlend)
        {
            AudioClip audioClip = instance.categories[category].clips[clip];

            GameObject go = new GameObject(audioClip.name);
            go.transform.position = position;

            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = audioClip;
            source.volume = volume;
            source.pitch = pitch;
            source.spatialBlend = spatialBlend;
            source.Play();

            Destroy(go, audioClip.length);
            return audioClip;
        }
    }
}
