// Stands in for Unity's audio and animation (AudioSource, AudioClip, Animator and its controller): values are held, nothing plays.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public bool mute { get; set; }
        // Nothing has length here, so nothing is ever still playing.
        public bool isPlaying => false;

        public void Play() { }
        public void PlayOneShot(AudioClip clip) { }
        public void Pause() { }
        public void UnPause() { }
        public void Stop() { }
    }

    public class AnimationClip : Object { }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public float length => 0;
        public bool IsName(string name) => name == state;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        string state;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1;
        public bool isInitialized => true;

        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public int GetInteger(string name) => parameters.TryGetValue(name, out var v) && v is int i ? i : 0;
        public void SetLayerWeight(int layerIndex, float weight) { }
        public void Play(string stateName) => state = stateName;
        public void Play(string stateName, int layer, float normalizedTime) => state = stateName;
        public bool IsInTransition(int layerIndex) => false;
        /// <summary>
        /// Every layer index gives the name last passed to Play, whether or not it exists, and a
        /// length of 0, whereas Unity reports the state that layer's controller is actually in and
        /// its clip's length.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { state = state };
    }
}
