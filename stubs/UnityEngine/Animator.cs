// Stand-in for UnityEngine (Unity engine), written for this project: the animator: parameters and clip events as the prefab lists them; an event sends its message every 'every' seconds of animator time while its bool is true and no trigger is set.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [SerializeField] string[] bools = new string[0];
        [SerializeField] string[] triggers = new string[0];
        [SerializeField] AnimatorEvent[] events = new AnimatorEvent[0];
        [SerializeField] private float m_Speed = 1f;
        readonly Dictionary<string, bool> values = new Dictionary<string, bool>();
        float[] timers; // animator time since each event's bool turned true (or since its last call)

        public float speed { get => m_Speed; set => m_Speed = value; }

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var list = new List<AnimatorControllerParameter>();
                foreach (var b in bools) list.Add(new AnimatorControllerParameter { name = b, type = AnimatorControllerParameterType.Bool });
                foreach (var t in triggers) list.Add(new AnimatorControllerParameter { name = t, type = AnimatorControllerParameterType.Trigger });
                return list.ToArray();
            }
        }

        public void SetBool(string name, bool value) { values[name] = value; }
        public bool GetBool(string name) => values.TryGetValue(name, out bool v) && v;
        public void SetTrigger(string name) { values[name] = true; }
        public void ResetTrigger(string name) { values[name] = false; }

        // Engine.Step hook: advance animator time (deltaTime * speed) and send clip events.
        internal static void StepAll(float deltaTime)
        {
            foreach (var a in World.FindAll<Animator>())
            {
                if (!a.enabled) continue;
                if (a.timers == null || a.timers.Length != a.events.Length) a.timers = new float[a.events.Length];
                // A set trigger (Die, CharredDie) takes the animator into that trigger's state, where the bools' clips no longer play.
                bool triggered = System.Array.Exists(a.triggers, a.GetBool);
                for (int i = 0; i < a.events.Length; i++)
                {
                    var e = a.events[i];
                    if (triggered || !a.GetBool(e.@while)) { a.timers[i] = 0f; continue; }
                    a.timers[i] += deltaTime * a.speed;
                    // A small tolerance so that frames of 1/60 s add up to a whole interval.
                    while (e.every > 0f && a.timers[i] >= e.every - 1e-4f && a.GetBool(e.@while) && a.isActiveAndEnabled)
                    {
                        a.timers[i] -= e.every;
                        a.gameObject.SendMessage(e.call, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
        }

        // Engine.Reset hook: animator state lives on the animators, which Reset destroys.
        internal static void ResetState() { }
    }
}
