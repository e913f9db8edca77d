// Stand-in for AR Foundation's ARSession and ARSubsystemManager: starting a session reports the device's answer (UnityStub.ArDevice) one state a frame.
using System;
using System.Collections.Generic;
using UnityStub;

namespace UnityEngine.XR.ARFoundation
{
    public enum ARSystemState
    {
        None,
        Unsupported,
        CheckingAvailability,
        NeedsInstall,
        Installing,
        Ready,
        SessionInitializing,
        SessionTracking
    }

    public struct ARSystemStateChangedEventArgs
    {
        public ARSystemStateChangedEventArgs(ARSystemState state)
        {
            this.state = state;
        }

        public ARSystemState state { get; }
    }

    public static class ARSubsystemManager
    {
        public static ARSystemState systemState { get; private set; }

        public static event Action<ARSystemStateChangedEventArgs> systemStateChanged;

        internal static void SetState(ARSystemState state)
        {
            if (systemState == state)
            {
                return;
            }
            systemState = state;
            systemStateChanged?.Invoke(new ARSystemStateChangedEventArgs(state));
        }

        internal static void Reset()
        {
            systemState = ARSystemState.None;
            systemStateChanged = null;
        }
    }

    public class ARSession : MonoBehaviour
    {
        readonly Queue<ARSystemState> pending = new Queue<ARSystemState>();

        /// <summary>
        /// The whole sequence is fixed here from ArDevice.SessionAnswer and only replayed later,
        /// whereas in AR Foundation the states follow the device's own availability checks and
        /// install flow as they happen.
        /// </summary>
        void OnEnable()
        {
            pending.Clear();
            if (ARSubsystemManager.systemState == ARSystemState.None)
            {
                pending.Enqueue(ARSystemState.CheckingAvailability);
            }
            switch (ArDevice.SessionAnswer)
            {
                case SessionAnswer.Tracking:
                    pending.Enqueue(ARSystemState.Ready);
                    pending.Enqueue(ARSystemState.SessionInitializing);
                    pending.Enqueue(ARSystemState.SessionTracking);
                    break;
                case SessionAnswer.Unsupported:
                    pending.Enqueue(ARSystemState.Unsupported);
                    break;
                case SessionAnswer.Install:
                    // ARCore is missing: the install starts, then the user declines it.
                    pending.Enqueue(ARSystemState.NeedsInstall);
                    pending.Enqueue(ARSystemState.Installing);
                    pending.Enqueue(ARSystemState.NeedsInstall);
                    break;
            }
        }

        void Update()
        {
            if (pending.Count > 0)
            {
                ARSubsystemManager.SetState(pending.Dequeue());
            }
        }

        void OnDisable()
        {
            pending.Clear();
            // Stopping a running session leaves the device ready for the next one.
            if (ARSubsystemManager.systemState == ARSystemState.SessionInitializing ||
                ARSubsystemManager.systemState == ARSystemState.SessionTracking)
            {
                ARSubsystemManager.SetState(ARSystemState.Ready);
            }
        }
    }

    // The camera feed drawn behind the scene: no rendering, only its enabled state.
    public class ARCameraBackground : MonoBehaviour
    {
    }
}
