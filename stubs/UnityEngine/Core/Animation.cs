// Stands in for the Unity engine's legacy Animation, AnimationState, AnimationClip, AnimationEvent and
// WrapMode. States come from clips added with AddClip (or set as clip); a playing state advances its time
// by deltaTime * speed each frame and, leaving [0, length], stops and rewinds (Once/Default), wraps (Loop)
// or holds (ClampForever). Play stops the other states of the same layer. A playing state samples its
// clip's curves (a transform's localPosition or localEulerAngles, by component) on the objects at their
// paths each frame; a clip's events are called on the animated object when the playing time passes them
// (either way).
using System;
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

    // A curve of straight segments between its keys, held at its ends.
    public sealed class AnimationCurve
    {
        readonly float[] m_Times, m_Values;

        AnimationCurve(float[] times, float[] values)
        {
            m_Times = times;
            m_Values = values;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new[] { timeStart, timeEnd }, new[] { valueStart, valueEnd });
        }

        public float Evaluate(float time)
        {
            int i = 1;
            while (i < m_Times.Length - 1 && time > m_Times[i]) i++;
            float span = m_Times[i] - m_Times[i - 1];
            return Mathf.Lerp(m_Values[i - 1], m_Values[i], span > 0f ? (time - m_Times[i - 1]) / span : 1f);
        }

        internal float LastTime
        {
            get { return m_Times[m_Times.Length - 1]; }
        }
    }

    public sealed class AnimationClip : Object
    {
        List<AnimationEvent> m_Events = new List<AnimationEvent>();
        List<(string path, string property, AnimationCurve curve)> m_Curves = new List<(string, string, AnimationCurve)>();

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

        // A transform's property ("localPosition.x" ... "localEulerAngles.z") on the object at the path
        // under the animated one ("" for itself); the clip lasts at least to the curve's last key.
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            m_Curves.Add((relativePath, propertyName, curve));
            length = Mathf.Max(length, curve.LastTime);
        }

        public void SampleAnimation(GameObject go, float time)
        {
            foreach (var (path, property, curve) in m_Curves)
            {
                Transform t = path == "" ? go.transform : go.transform.Find(path);
                if (t == null)
                {
                    continue;
                }
                int axis = property[property.Length - 1] - 'x';
                bool position = property.StartsWith("localPosition");
                Vector3 v = position ? t.localPosition : t.localEulerAngles;
                v[axis] = curve.Evaluate(time);
                if (position)
                {
                    t.localPosition = v;
                }
                else
                {
                    t.localEulerAngles = v;
                }
            }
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
                clip.SampleAnimation(owner, time);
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
                // Stopped at its end, the last pose stays.
                clip.SampleAnimation(owner, Mathf.Clamp(time, 0f, len));
                enabled = false;
                time = 0f;
                return;
            }
            clip.SampleAnimation(owner, time);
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
