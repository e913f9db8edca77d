// Stub-only control API (no Unity counterpart): the user's finger and keys, fed to Input and the EventSystem one frame at a time.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityStub
{
    public static class UserInput
    {
        sealed class Frame
        {
            internal readonly List<UnityEngine.Touch> touches = new List<UnityEngine.Touch>();
            internal readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
            internal readonly Dictionary<string, float> axes = new Dictionary<string, float>();
            internal readonly List<Action> pointer = new List<Action>();
            internal readonly HashSet<int> overUi = new HashSet<int>();
        }

        public const int DragFrames = 5;

        static readonly List<Frame> queue = new List<Frame>();
        static readonly Dictionary<int, Vector2> fingers = new Dictionary<int, Vector2>();
        static int gestureFrames;

        [ModuleInitializer]
        internal static void Hook()
        {
            Engine.BeforeFrame += Advance;
            Engine.OnReset += () =>
            {
                queue.Clear();
                fingers.Clear();
                gestureFrames = 0;
                Input.Clear();
                EventSystem.PointersOverUi.Clear();
            };
        }

        // Frames of input still waiting to be played.
        public static int PendingFrames => queue.Count;

        static Frame At(int index)
        {
            while (queue.Count <= index) queue.Add(new Frame());
            return queue[index];
        }

        // A screen touch of one finger in the next frame; deltaPosition is measured from that finger's last touch.
        public static void Touch(Vector2 position, TouchPhase phase, int fingerId = 0)
        {
            var delta = phase != TouchPhase.Began && fingers.TryGetValue(fingerId, out var last) ? position - last : Vector2.zero;
            if (phase == TouchPhase.Ended || phase == TouchPhase.Canceled) fingers.Remove(fingerId);
            else fingers[fingerId] = position;
            At(0).touches.Add(MakeTouch(fingerId, position, delta, phase));
        }

        // A key held during the next frame (GetKey and GetKeyDown answer true then).
        public static void Key(KeyCode key) => At(0).keys.Add(key);

        // Pointer down, up and click on target (a Button's onClick among them), after any gesture still queued.
        // A UI object takes the whole tap in one frame; a scene object is also touched on screen
        // where the main camera sees it: Began in the first frame, Ended in the second, with the up and click.
        public static void Tap(GameObject target)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            var steps = new List<Action<Gesture>> { g => g.Press() };
            if (IsUi(target)) steps[0] = g => { g.Press(); g.Release(); };
            else steps.Add(g => g.Release());
            Play(target, Vector2.zero, steps);
        }

        // Press on target, move by delta over DragFrames frames (begin drag once past the drag threshold, drag each
        // frame), release in the frame after. A scene object also gets the matching screen touches.
        public static void Drag(GameObject target, Vector2 delta)
        {
            var steps = new List<Action<Gesture>> { g => g.Press() };
            for (int i = 0; i < DragFrames; i++) steps.Add(g => g.Move(delta / DragFrames));
            steps.Add(g => g.Release());
            Play(target, delta / DragFrames, steps);
        }

        static void Play(GameObject target, Vector2 step, List<Action<Gesture>> steps)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            bool ui = IsUi(target);
            var gesture = new Gesture(target, ScreenPosition(target));
            int first = gestureFrames;
            var position = gesture.data.position;
            for (int i = 0; i < steps.Count; i++)
            {
                var frame = At(first + i);
                var action = steps[i];
                frame.pointer.Add(() => action(gesture));
                if (ui)
                {
                    frame.overUi.Add(0);
                    continue;
                }
                bool last = i == steps.Count - 1, moving = i > 0 && !last;
                if (moving) position += step;
                frame.touches.Add(MakeTouch(0, position, moving ? step : Vector2.zero,
                    i == 0 ? TouchPhase.Began : last ? TouchPhase.Ended : TouchPhase.Moved));
            }
            gestureFrames = first + steps.Count;
        }

        static UnityEngine.Touch MakeTouch(int fingerId, Vector2 position, Vector2 delta, TouchPhase phase)
            => new UnityEngine.Touch { fingerId = fingerId, position = position, deltaPosition = delta, deltaTime = Engine.FrameTime, tapCount = 1, phase = phase };

        // UI: a RectTransform or anything under a Canvas.
        static bool IsUi(GameObject go) => go.transform is RectTransform || go.GetComponentInParent<Canvas>() != null;

        // A UI object's position is in screen pixels (an overlay canvas); a scene object is projected by the main camera.
        static Vector2 ScreenPosition(GameObject go)
        {
            if (IsUi(go)) return new Vector2(go.transform.position.x, go.transform.position.y);
            var camera = Camera.main;
            if (camera == null) return new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            var collider = go.GetComponentInChildren<Collider>();
            var point = collider != null ? collider.bounds.center : go.transform.position;
            var screen = camera.WorldToScreenPoint(point);
            return new Vector2(screen.x, screen.y);
        }

        static void Advance()
        {
            Frame frame = null;
            if (queue.Count > 0)
            {
                frame = queue[0];
                queue.RemoveAt(0);
            }
            if (gestureFrames > 0) gestureFrames--;
            frame = frame ?? new Frame();
            // As on a phone, the mouse axes follow the first touch's movement (the Input Manager's default sensitivity).
            if (frame.touches.Count > 0)
            {
                frame.axes["Mouse X"] = frame.touches[0].deltaPosition.x * 0.1f;
                frame.axes["Mouse Y"] = frame.touches[0].deltaPosition.y * 0.1f;
            }
            Input.Feed(frame.touches.ToArray(), frame.keys, frame.axes);
            EventSystem.PointersOverUi.Clear();
            EventSystem.PointersOverUi.UnionWith(frame.overUi);
            foreach (var action in frame.pointer)
            {
                try { action(); }
                catch (Exception e) { Engine.Report(e); }
            }
        }

        // One finger's press-move-release on one object, routed as Unity's input module does.
        sealed class Gesture
        {
            readonly GameObject target;
            internal readonly PointerEventData data;
            bool blocked;

            internal Gesture(GameObject target, Vector2 position)
            {
                this.target = target;
                data = new PointerEventData(EventSystem.current) { pointerId = 0, position = position, button = PointerEventData.InputButton.Left };
            }

            // Nothing under the finger takes the events if the object is inactive or a CanvasGroup above it lets rays through.
            static bool CanBeHit(GameObject go)
            {
                if (go == null || !go.activeInHierarchy) return false;
                for (var t = go.transform; t != null; t = t.parent)
                {
                    var group = t.GetComponent<CanvasGroup>();
                    if (group != null && group.enabled)
                    {
                        if (!group.blocksRaycasts) return false;
                        if (group.ignoreParentGroups) break;
                    }
                }
                return true;
            }

            internal void Press()
            {
                blocked = !CanBeHit(target);
                if (blocked)
                {
                    Debug.LogWarning("UserInput: " + (target == null ? "a destroyed object" : target.name) + " can't be touched now (inactive or not blocking raycasts).");
                    return;
                }
                data.delta = Vector2.zero;
                data.pressPosition = data.position;
                data.eligibleForClick = true;
                data.dragging = false;
                data.clickCount = 1;
                data.clickTime = Time.time;
                for (var t = target.transform; t != null; t = t.parent)
                    ExecuteEvents.Execute<IPointerEnterHandler>(t.gameObject, data, (h, d) => h.OnPointerEnter((PointerEventData)d));
                data.pointerEnter = target;
                var press = ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(target, data, (h, d) => h.OnPointerDown((PointerEventData)d));
                data.pointerPress = press != null ? press : ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
                data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target);
                if (data.pointerDrag != null)
                    ExecuteEvents.Execute<IInitializePotentialDragHandler>(data.pointerDrag, data, (h, d) => h.OnInitializePotentialDrag((PointerEventData)d));
            }

            internal void Move(Vector2 delta)
            {
                if (blocked) return;
                data.delta = delta;
                data.position += delta;
                if (data.pointerDrag == null) return;
                int threshold = EventSystem.current != null ? EventSystem.current.pixelDragThreshold : 10;
                if (!data.dragging && (data.position - data.pressPosition).sqrMagnitude >= threshold * threshold)
                {
                    ExecuteEvents.Execute<IBeginDragHandler>(data.pointerDrag, data, (h, d) => h.OnBeginDrag((PointerEventData)d));
                    data.dragging = true;
                }
                if (!data.dragging) return;
                if (data.pointerPress != data.pointerDrag)
                {
                    ExecuteEvents.Execute<IPointerUpHandler>(data.pointerPress, data, (h, d) => h.OnPointerUp((PointerEventData)d));
                    data.eligibleForClick = false;
                    data.pointerPress = null;
                }
                ExecuteEvents.Execute<IDragHandler>(data.pointerDrag, data, (h, d) => h.OnDrag((PointerEventData)d));
            }

            internal void Release()
            {
                if (blocked) return;
                data.delta = Vector2.zero;
                ExecuteEvents.Execute<IPointerUpHandler>(data.pointerPress, data, (h, d) => h.OnPointerUp((PointerEventData)d));
                var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
                if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick)
                    ExecuteEvents.Execute<IPointerClickHandler>(data.pointerPress, data, (h, d) => h.OnPointerClick((PointerEventData)d));
                else if (data.pointerDrag != null && data.dragging)
                    ExecuteEvents.ExecuteHierarchy<IDropHandler>(target, data, (h, d) => h.OnDrop((PointerEventData)d));
                if (data.pointerDrag != null && data.dragging)
                    ExecuteEvents.Execute<IEndDragHandler>(data.pointerDrag, data, (h, d) => h.OnEndDrag((PointerEventData)d));
                data.pointerPress = null;
                data.pointerDrag = null;
                data.dragging = false;
                for (var t = target != null ? target.transform : null; t != null; t = t.parent)
                    ExecuteEvents.Execute<IPointerExitHandler>(t.gameObject, data, (h, d) => h.OnPointerExit((PointerEventData)d));
                data.pointerEnter = null;
            }
        }
    }
}
