// Stand-in control for the AR phone (UnityStub, stub-only): what the user and ARCore answer, and the surfaces the camera finds.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Experimental.XR;
using UnityEngine.XR.ARFoundation;

namespace UnityStub
{
    public enum CameraAnswer { Allow, Deny }

    public enum SessionAnswer { Tracking, Unsupported, Install }

    public static class ArDevice
    {
        // What the user answers when the camera permission is asked for.
        public static CameraAnswer CameraPermission { get; set; } = CameraAnswer.Allow;

        // What ARCore reports when an ARSession starts: tracking, an unsupported device, or an
        // ARCore install that is started and then declined.
        public static SessionAnswer SessionAnswer { get; set; } = SessionAnswer.Tracking;

        // Where the phone is and how it is turned, in session space (the space of the planes).
        public static Vector3 PhonePosition { get; private set; }
        public static Quaternion PhoneRotation { get; private set; } = Quaternion.identity;

        // The phone at position, tilted pitch degrees down and turned heading degrees round.
        public static void SetPhone(Vector3 position, float pitch, float heading = 0f)
        {
            PhonePosition = position;
            PhoneRotation = Quaternion.Euler(pitch, heading, 0f);
        }

        internal static readonly HashSet<string> Granted = new HashSet<string>();

        // Horizontal surfaces in session space; an ARPlaneManager turns them into ARPlanes while the
        // session tracks.
        internal static readonly List<(Vector3 position, float size, PlaneAlignment alignment)> Surfaces = new List<(Vector3, float, PlaneAlignment)>();

        // A horizontal surface of size x size metres centred at position (session space), facing up
        // (a table, the floor) or down (a ceiling).
        public static void AddPlane(Vector3 position, float size = 1f, PlaneAlignment alignment = PlaneAlignment.HorizontalUp)
        {
            Surfaces.Add((position, size, alignment));
        }

        [ModuleInitializer]
        internal static void Hook()
        {
            Engine.OnReset += Reset;
        }

        static void Reset()
        {
            CameraPermission = CameraAnswer.Allow;
            SessionAnswer = SessionAnswer.Tracking;
            SetPhone(Vector3.zero, 0f);
            Granted.Clear();
            Surfaces.Clear();
            ARPlaneManager.s_Trackables.Clear();
            ARSubsystemManager.Reset();
        }
    }

    // Device/host work that answers later than the call: run at the start of a frame once due.
    internal static class Later
    {
        static readonly List<(float at, Action action)> due = new List<(float, Action)>();

        internal static void Run(float delay, Action action)
        {
            due.Add((Time.time + delay, action));
        }

        [ModuleInitializer]
        internal static void Hook()
        {
            Engine.BeforeFrame += Tick;
            Engine.OnReset += due.Clear;
        }

        static void Tick()
        {
            var ready = due.FindAll(d => Time.time >= d.at);
            due.RemoveAll(d => Time.time >= d.at);
            foreach (var d in ready)
            {
                try
                {
                    d.action();
                }
                catch (Exception e)
                {
                    Engine.Report(e);
                }
            }
        }
    }
}
