// Stands in for the Unity engine's legacy Animation, AnimationState, AnimationClip, AnimationEvent and
// WrapMode. States come from clips added with AddClip (or set as clip); a playing state advances its time
// by deltaTime * speed each frame and, leaving [0, length], stops and rewinds (Once/Default), wraps (Loop)
// or holds (ClampForever). Play stops the other states of the same layer. No curves are sampled; a clip's
// events are called on the animated object when the playing time passes them (either way).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Loop = 2,
        ClampForever = 8
    }

    // One call a clip makes: when its time passes `time`, the animated object's method functionName gets
    // the parameter of its own parameter type (float, int, string, object, the event), or none.
    public sealed class AnimationEvent
    {
        public float time;
        public string functionName;
        public float floatParameter;
        public int intParameter;
        public string stringParameter;
        public Object objectReferenceParameter;
    }

    public sealed class AnimationClip : Object
    {
        List<AnimationEvent> m_Events = new List<AnimationEvent>();

        public AnimationClip()
        {
        }

        // Stand-in constructor: the engine takes the length from the clip's curves, which are not kept here.
        public AnimationClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public float length { get; private set; }

        public WrapMode wrapMode { get; set; }

        public AnimationEvent[] events
        {
            get { return m_Events.ToArray(); }
            set { m_Events = new List<AnimationEvent>(value); }
        }

        public void AddEvent(AnimationEvent evt)
        {
            m_Events.Add(evt);
        }
    }

    public sealed class AnimationState
    {
        public AnimationState(AnimationClip clip, string name)
        {
            this.clip = clip;
            this.name = name;
            wrapMode = clip.wrapMode;
        }

        public AnimationClip clip { get; private set; }

        public string name { get; set; }

        public float time { get; set; }

        public float speed { get; set; } = 1f;

        public int layer { get; set; }

        public bool enabled { get; set; }

        public WrapMode wrapMode { get; set; }

        public float length
        {
            get { return clip.length; }
        }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }

        internal void Advance(float deltaTime, GameObject owner)
        {
            float from = time;
            time += deltaTime * speed;
            // The events passed this frame, played forwards or backwards.
            foreach (AnimationEvent e in clip.events)
            {
                if (time > from ? (e.time > from && e.time <= time) : (time < from && e.time < from && e.time >= time))
                {
                    Messages.SendAnimationEvent(owner, e);
                }
            }
            float len = length;
            if (time >= 0f && time <= len)
            {
                return;
            }
            if (wrapMode == WrapMode.Loop && len > 0f)
            {
                time = Mathf.Repeat(time, len);
            }
            else if (wrapMode == WrapMode.ClampForever)
            {
                time = Mathf.Clamp(time, 0f, len);
            }
            else
            {
                enabled = false;
                time = 0f;
            }
        }
    }

    public sealed class Animation : Behaviour
    {
        List<AnimationState> m_States = new List<AnimationState>();
        AnimationClip m_Clip;

        // The default clip; setting it also gives it a state under its name.
        public AnimationClip clip
        {
            get { return m_Clip; }
            set
            {
                m_Clip = value;
                if (value != null && this[value.name] == null)
                {
                    AddClip(value, value.name);
                }
            }
        }

        public AnimationState this[string name]
        {
            get
            {
                foreach (AnimationState s in m_States)
                {
                    if (s.name == name)
                    {
                        return s;
                    }
                }
                return null;
            }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            AnimationState old = this[newName];
            if (old != null)
            {
                m_States.Remove(old);
            }
            m_States.Add(new AnimationState(clip, newName));
        }

        // Plays the state from its current time, stopping the others of its layer.
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            foreach (AnimationState s in m_States)
            {
                if (s != state && s.layer == state.layer && s.enabled)
                {
                    s.enabled = false;
                    s.time = 0f;
                }
            }
            state.enabled = true;
            return true;
        }

        // Stopping rewinds, as in the engine.
        public void Stop(string name)
        {
            AnimationState state = this[name];
            if (state != null)
            {
                state.enabled = false;
                state.time = 0f;
            }
        }

        public bool IsPlaying(string name)
        {
            AnimationState state = this[name];
            return state != null && state.enabled;
        }

        internal override void OnComponentCreated()
        {
            base.OnComponentCreated();
            EngineLoop.AddTicker(this);
        }

        // A copy gets states of its own.
        internal override void OnAfterClone(Object original)
        {
            List<AnimationState> states = new List<AnimationState>();
            foreach (AnimationState s in ((Animation)original).m_States)
            {
                AnimationState copy = new AnimationState(s.clip, s.name);
                copy.time = s.time;
                copy.speed = s.speed;
                copy.layer = s.layer;
                copy.enabled = s.enabled;
                copy.wrapMode = s.wrapMode;
                states.Add(copy);
            }
            m_States = states;
        }

        internal override void Tick(float deltaTime, float unscaledDeltaTime)
        {
            if (!enabled || !gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (AnimationState s in m_States)
            {
                if (s.enabled)
                {
                    s.Advance(deltaTime, gameObject);
                }
            }
        }
    }
}
