// Stand-in for UnityEngine.Animator (Unity engine): holds its parameters and the state it was told to play; nothing is drawn.
// A trigger or state named like a clip of its controller plays that clip's events and curves on the object, over the
// loop's time.
// parameters lists the ones set so far (there is no controller asset to declare them).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        readonly Dictionary<string, AnimatorControllerParameterType> m_Types = new Dictionary<string, AnimatorControllerParameterType>();
        readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
        int m_StateHash;
        float m_StateTime;

        static readonly List<Animator> s_Playing = new List<Animator>();
        AnimationClip m_Clip;
        float m_ClipTime;
        int m_NextEvent;

        public float speed { get; set; } = 1f;
        public AnimatorUpdateMode updateMode { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var list = new List<AnimatorControllerParameter>();
                foreach (var p in m_Types) list.Add(new AnimatorControllerParameter { name = p.Key, type = p.Value });
                return list.ToArray();
            }
        }

        /// <summary>
        /// A name not set before is added here, whereas Unity warns that the parameter does not
        /// exist and ignores the call.
        /// </summary>
        void Set(string name, AnimatorControllerParameterType type, object value) { m_Types[name] = type; m_Values[name] = value; }
        T Get<T>(string name) => m_Values.TryGetValue(name, out object v) && v is T t ? t : default;

        public void SetBool(string name, bool value) { Set(name, AnimatorControllerParameterType.Bool, value); }
        public bool GetBool(string name) => Get<bool>(name);
        public void SetFloat(string name, float value) { Set(name, AnimatorControllerParameterType.Float, value); }
        public float GetFloat(string name) => Get<float>(name);
        public void SetInteger(string name, int value) { Set(name, AnimatorControllerParameterType.Int, value); }
        public int GetInteger(string name) => Get<int>(name);
        // A trigger stays set until ResetTrigger: there are no transitions to use it up.
        public void SetTrigger(string name) { Set(name, AnimatorControllerParameterType.Trigger, true); PlayClip(name); }
        public void ResetTrigger(string name) { Set(name, AnimatorControllerParameterType.Trigger, false); }

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name ?? "") h = (h ^ c) * 16777619;
                return h;
            }
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); PlayClip(stateName); }

        void PlayClip(string name)
        {
            AnimationClip clip = System.Array.Find(runtimeAnimatorController?.animationClips ?? new AnimationClip[0], c => c != null && c.name == name);
            if (clip == null) return;
            m_Clip = clip;
            m_ClipTime = 0f;
            m_NextEvent = 0;
            if (!s_Playing.Contains(this)) s_Playing.Add(this);
        }

        // Called by the frame loop after Update: advances the playing clips and calls their due events.
        internal static void Tick(float deltaTime, float unscaledDeltaTime)
        {
            foreach (Animator a in s_Playing.ToArray())
            {
                if (a == null || a.m_Clip == null) { s_Playing.Remove(a); continue; }
                if (!a.isActiveAndEnabled) continue;
                a.m_ClipTime += (a.updateMode == AnimatorUpdateMode.UnscaledTime ? unscaledDeltaTime : deltaTime) * a.speed;
                AnimationClip clip = a.m_Clip;
                clip.Sample(a.transform, a.m_ClipTime);
                AnimationEvent[] events = clip.events;
                System.Array.Sort(events, (x, y) => x.time.CompareTo(y.time));
                while (a.m_Clip == clip && a.m_NextEvent < events.Length && events[a.m_NextEvent].time <= a.m_ClipTime)
                {
                    string method = events[a.m_NextEvent++].functionName;
                    foreach (MonoBehaviour mb in a.GetComponents<MonoBehaviour>()) StandIn.Messages.Send(mb, method);
                }
                if (a.m_Clip == clip && a.m_ClipTime >= clip.length && a.m_NextEvent >= events.Length)
                {
                    a.m_Clip = null;
                    s_Playing.Remove(a);
                }
            }
        }

        /// <summary>
        /// Here any hash becomes the current state and the layer is ignored. Unity warns about a
        /// state it cannot find, and its normalizedTime advances as the state plays; here it stays
        /// as given.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            m_StateHash = stateNameHash;
            m_StateTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { m_Hash = m_StateHash, m_NormalizedTime = m_StateTime };
    }
}
