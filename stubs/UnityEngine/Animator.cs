// Stand-in for UnityEngine (Unity engine), written for this project: the animator: parameters and clip events as the prefab lists them (declarations; stepping comes with the physics work).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [SerializeField] string[] bools = new string[0];
        [SerializeField] string[] triggers = new string[0];
        [SerializeField] AnimatorEvent[] events = new AnimatorEvent[0];
        [SerializeField] private float m_Speed = 1f;
        readonly Dictionary<string, bool> values = new Dictionary<string, bool>();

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
        public void SetTrigger(string name) { values[name] = true; }
        public void ResetTrigger(string name) { values[name] = false; }

        // Engine.Step hook: advance animator time and send clip events.
        internal static void StepAll(float deltaTime) { }
        // Engine.Reset hook.
        internal static void ResetState() { }
    }
}
