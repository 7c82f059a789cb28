// Stand-in for the Unity engine (UnityEngine): Animation, AnimationClip, AnimationState, Animator (nothing is animated; state and triggers are kept).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Animation data is stored without animating anything: an AnimationClip's length is a plain
    /// stored value, Animation only advances each playing state's time and never changes a
    /// property, and Animator only appends trigger names to its Triggers list, which Unity's
    /// Animator does not have. Unity's versions, by contrast, evaluate curves and run a state
    /// machine.
    /// </summary>
    public sealed class AnimationClip : Object
    {
        internal float clipLength;

        public float length { get { return clipLength; } }
    }

    public sealed class AnimationState
    {
        internal bool playing;

        internal AnimationState(string name, AnimationClip clip)
        {
            this.name = name;
            this.clip = clip;
            speed = 1f;
        }

        public string name { get; set; }
        public AnimationClip clip { get; private set; }
        public float speed { get; set; }
        public float time { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }
    }

    /// <summary>Keeps clips by name; Play runs the default clip's state, whose time advances by speed with game time
    /// and which stops (time back to 0) when it passes either end.</summary>
    public sealed class Animation : Behaviour
    {
        AnimationClip m_Clip;
        List<string> clipNames = new List<string>();
        List<AnimationClip> clips = new List<AnimationClip>();

        [NonSerialized] Dictionary<string, AnimationState> states;

        public AnimationClip clip { get { return m_Clip; } set { m_Clip = value; } }

        public AnimationState this[string name]
        {
            get
            {
                if (states == null) states = new Dictionary<string, AnimationState>();
                AnimationState state;
                if (states.TryGetValue(name, out state)) return state;
                AnimationClip found = GetClip(name);
                if (found == null && m_Clip != null && m_Clip.name == name) found = m_Clip;
                if (found == null) return null;
                state = new AnimationState(name, found);
                states[name] = state;
                return state;
            }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            int i = clipNames.IndexOf(newName);
            if (i >= 0)
            {
                clips[i] = clip;
                if (states != null) states.Remove(newName);
            }
            else
            {
                clipNames.Add(newName);
                clips.Add(clip);
            }
        }

        public AnimationClip GetClip(string name)
        {
            int i = clipNames.IndexOf(name);
            return i >= 0 ? clips[i] : null;
        }

        public bool Play()
        {
            if (m_Clip == null) return false;
            AnimationState state = this[m_Clip.name];
            if (state == null) return false;
            foreach (AnimationState other in states.Values) other.playing = false;
            state.playing = true;
            return true;
        }

        internal override void EngineFrame()
        {
            if (states == null) return;
            foreach (AnimationState state in states.Values)
            {
                if (!state.playing) continue;
                state.time += state.speed * Time.deltaTime;
                if ((state.speed > 0 && state.time >= state.length) || (state.speed < 0 && state.time <= 0))
                {
                    state.playing = false;
                    state.time = 0f;
                }
            }
        }
    }

    public class Animator : Behaviour
    {
        /// <summary>Every trigger set on this animator, in order.</summary>
        [NonSerialized] List<string> triggers;

        public List<string> Triggers { get { return triggers ?? (triggers = new List<string>()); } }

        public void SetTrigger(string name)
        {
            Triggers.Add(name);
        }
    }
}
