// Stand-in for UnityEngine (Unity engine), written for this project: the frame loop and input feeding used by the host and the tests (no Unity counterpart).
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace UnityEngine.StandIn
{
    public static class Engine
    {
        static readonly HashSet<int> mouseNext = new HashSet<int>(), mouseNow = new HashSet<int>();
        static readonly HashSet<KeyCode> keysNext = new HashSet<KeyCode>(), keysNow = new HashSet<KeyCode>();
        static GameObject uiClicked;
        static string projectRoot;

        public static int FrameCount { get; private set; }
        public static Vector2 PointerScreen { get; set; }

        // The first folder upward from the working directory holding Resources/ (or ProjectSettings/).
        public static string ProjectRoot
        {
            get
            {
                if (projectRoot != null) return projectRoot;
                for (var d = new DirectoryInfo(Directory.GetCurrentDirectory()); d != null; d = d.Parent)
                    if (Directory.Exists(Path.Combine(d.FullName, "Resources")) || Directory.Exists(Path.Combine(d.FullName, "ProjectSettings")))
                        return projectRoot = d.FullName;
                return projectRoot = Directory.GetCurrentDirectory();
            }
        }

        // Button / key is down during the next Step only. A left press is a world tap: the pointer leaves the UI.
        public static void PressMouse(int button)
        {
            mouseNext.Add(button);
            if (button == 0) EventSystem.ClearPointerOver();
        }
        public static void PressKey(KeyCode key) => keysNext.Add(key);

        // A UI click: the pointer goes over target and button 0 goes down for the next Step, whose Updates are
        // followed by the click on target.
        public static void ClickUI(GameObject target)
        {
            PressMouse(0);
            uiClicked = target;
            EventSystem.Point(target);
        }

        internal static bool MouseDown(int button) => mouseNow.Contains(button);
        internal static bool KeyDown(KeyCode key) => keysNow.Contains(key);

        public static void Step(float dt)
        {
            FrameCount++;
            mouseNow.Clear(); mouseNow.UnionWith(mouseNext); mouseNext.Clear();
            keysNow.Clear(); keysNow.UnionWith(keysNext); keysNext.Clear();
            GameObject clicked = uiClicked;
            uiClicked = null;

            Time.deltaTime = dt * Time.timeScale;
            Time.timeD += Time.deltaTime;
            World.RunStarts();
            Physics2D.StepPhysics(Time.deltaTime);
            if (MouseDown(0) && !(EventSystem.current != null && EventSystem.current.IsPointerOverGameObject()))
                Physics2D.DispatchMouseDown();
            World.RunUpdates();
            if (clicked != null) EventSystem.Click(clicked);
            World.RunCoroutines();
            Animator.StepAll(Time.deltaTime);
            DOTween.StepAll(Time.deltaTime);
            World.RunDestroys();

            mouseNow.Clear();
            keysNow.Clear();
            if (clicked == null) EventSystem.ClearPointerOver();
        }

        // Destroys every object at once (no callbacks), forgets input, time and loaded assets.
        public static void Reset()
        {
            World.Clear();
            Time.Reset();
            FrameCount = 0;
            mouseNext.Clear(); mouseNow.Clear(); keysNext.Clear(); keysNow.Clear();
            uiClicked = null;
            PointerScreen = Vector2.zero;
            Physics2D.ResetState();
            Animator.ResetState();
            DOTween.ResetState();
            EventSystem.ResetState();
            EventSystem.current = null;
            Assets.Clear();
            ProjectSettings.Clear();
        }

        // OnApplicationQuit to every active script, then PlayerPrefs are written.
        public static void Quit()
        {
            World.Quit();
            PlayerPrefs.Save();
        }
    }
}
