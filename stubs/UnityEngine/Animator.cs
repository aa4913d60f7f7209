// Stand-in for Unity's Mecanim (UnityEngine): Animator with bool parameters, and a controller the host builds from named states.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    public sealed class AnimatorController : RuntimeAnimatorController
    {
        internal readonly List<(string state, string param, string[] events)> states = new List<(string, string, string[])>();
        internal readonly Dictionary<string, string> loops = new Dictionary<string, string>();

        public AnimatorController AddState(string state, string boolParameter, params string[] events)
        {
            states.Add((state, boolParameter, events));
            return this;
        }

        // A looping state: its clip, a second long, sends the event at the end of each loop while the state lasts.
        public AnimatorController AddLoop(string state, string loopEvent)
        {
            loops[state] = loopEvent;
            return this;
        }
    }

    public class AnimationClip : Object { }

    public struct AnimationInfo
    {
        public AnimationClip clip;
    }

    public sealed class Animator : Behaviour
    {
        Dictionary<string, bool> bools = new Dictionary<string, bool>();
        RuntimeAnimatorController controller;
        AnimationInfo[] info = Info("Idle");
        float time;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            // Write-only here, unlike Unity's readable property; assigning also resets the clip
            // state to Idle.
            set { controller = value; info = Info("Idle"); }
        }
        public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;
        public void SetBool(string name, bool value) => bools[name] = value;
        /// <summary>
        /// Layer and normalizedTime are ignored and the state is entered and sends its events,
        /// whereas Unity's Play uses both.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Enter(stateName);
        public AnimationInfo[] GetCurrentAnimationClipState(int layerIndex) => info;

        internal override void Cloned() => bools = new Dictionary<string, bool>(bools);

        static AnimationInfo[] Info(string state) => new[] { new AnimationInfo { clip = new AnimationClip { name = state } } };

        internal void Tick()
        {
            if (!(controller is AnimatorController c)) return;
            string s = "Idle";
            foreach (var st in c.states)
                if (st.param != null && GetBool(st.param)) { s = st.state; break; }
            if (s != info[0].clip.name) Enter(s);
            else if (c.loops.TryGetValue(s, out string e) && (time += Time.deltaTime) >= 1f) { time = 0; PlayerLoop.SendAll(go, e, null); }
        }

        void Enter(string state)
        {
            info = Info(state);
            time = 0;
            if (controller is AnimatorController c)
                foreach (var st in c.states)
                    if (st.state == state) foreach (var e in st.events) PlayerLoop.SendAll(go, e, null);
        }
    }
}
