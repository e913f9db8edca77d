// Stand-in for Unity's uGUI (UnityEngine.UI graphics, Button, ScrollRect, GridLayoutGroup, ContentSizeFitter; Canvas, CanvasGroup): state, clicks, scrolling, grid layout.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    [Serializable]
    public class RectOffset
    {
        /// <summary>
        /// There is no bottom field or vertical total here, unlike Unity's RectOffset, so layouts
        /// in this stub pad only the left, right and top.
        /// </summary>
        public int left, right, top;

        public RectOffset() { }

        public int horizontal => left + right;
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;

        public virtual Color color { get => m_Color; set => m_Color = value; }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Text : Graphic
    {
        [SerializeField] protected string m_Text = "";

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] bool m_Interactable = true;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        protected bool isPointerInside { get; private set; }
        protected bool isPointerDown { get; private set; }

        // Interactable only while every CanvasGroup above (up to one that ignores its parents) allows it, as in Unity.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled)
                {
                    if (!group.interactable) return false;
                    if (group.ignoreParentGroups) break;
                }
            }
            return true;
        }

        /// <summary>
        /// Only the press flag is kept. Unity's Selectable also selects the object and moves to its
        /// pressed transition (tint or sprite swap).
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) isPointerDown = true; }
        public virtual void OnPointerUp(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) isPointerDown = false; }
        public virtual void OnPointerEnter(PointerEventData eventData) => isPointerInside = true;
        public virtual void OnPointerExit(PointerEventData eventData) => isPointerInside = false;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable())
                return;
            m_OnClick.Invoke();
        }
    }

    /// <summary>
    /// Scrolls horizontally only; Unity's ScrollRect also scrolls vertically.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool inertia = true;
        public float decelerationRate = 0.135f;

        float normalizedX;
        bool dragging;

        public Vector2 velocity { get; set; }

        // Content width beyond the viewport, in canvas units: the distance a normalized position of 1 scrolls.
        float HiddenWidth
        {
            get
            {
                if (content == null) return 0f;
                var view = viewport != null ? viewport : transform as RectTransform;
                return content.sizeDelta.x - (view != null ? view.sizeDelta.x : 0f);
            }
        }

        public float horizontalNormalizedPosition
        {
            get => normalizedX;
            set
            {
                normalizedX = value;
                if (content != null)
                    content.anchoredPosition = new Vector2(-value * Mathf.Max(0f, HiddenWidth), content.anchoredPosition.y);
            }
        }

        public void StopMovement() => velocity = Vector2.zero;

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            velocity = Vector2.zero;
            dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            // The pointer delta is used as given, in screen pixels. Unity first maps the pointer
            // into the viewport's local space, so there canvas scale counts.
            float hidden = HiddenWidth;
            if (horizontal && hidden > 0f)
                horizontalNormalizedPosition = normalizedX - eventData.delta.x / hidden;
            // Velocity follows the pointer, blended half-way at each drag event. Unity derives it
            // in LateUpdate from how far the content moved.
            if (Time.deltaTime > 0f)
                velocity = Vector2.Lerp(velocity, eventData.delta / Time.deltaTime, 0.5f);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) dragging = false;
        }

        // Inertia: after a drag the content keeps moving and slows down, stopping at either end.
        protected virtual void LateUpdate()
        {
            float hidden = HiddenWidth;
            if (dragging || velocity == Vector2.zero) return;
            if (!inertia || !horizontal || hidden <= 0f) { velocity = Vector2.zero; return; }
            float dt = Time.deltaTime;
            float x = normalizedX - velocity.x * dt / hidden;
            velocity *= Mathf.Pow(decelerationRate, dt);
            // The content stops at either end, whereas Unity's default elastic movement lets it
            // pass the end and spring back.
            if (x < 0f || x > 1f || Mathf.Abs(velocity.x) < 1f)
                velocity = Vector2.zero;
            horizontalNormalizedPosition = Mathf.Clamp01(x);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        public RectOffset padding { get => m_Padding; set => m_Padding = value; }

        public abstract void SetLayoutHorizontal();

        // Unity rebuilds layouts before the canvas draws; here that is after LateUpdate's changes each frame.
        protected virtual void LateUpdate() => SetLayoutHorizontal();
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }
        public enum Axis { Horizontal = 0 }

        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;
        public Axis startAxis { get; set; }

        // Places the active children in cells from the upper left, rows first (or columns first), cell-sized.
        public override void SetLayoutHorizontal()
        {
            var children = new System.Collections.Generic.List<RectTransform>();
            foreach (Transform child in transform)
                if (child.gameObject.activeSelf && child is RectTransform rect) children.Add(rect);
            int n = children.Count;
            if (n == 0) return;

            int columns;
            if (constraint == Constraint.FixedColumnCount) columns = Mathf.Max(1, constraintCount);
            else if (constraint == Constraint.FixedRowCount) columns = Mathf.CeilToInt(n / (float)Mathf.Max(1, constraintCount));
            else
            {
                float width = ((RectTransform)transform).sizeDelta.x - padding.horizontal;
                columns = width > 0f ? Mathf.Max(1, Mathf.FloorToInt((width + spacing.x + 0.001f) / (cellSize.x + spacing.x))) : n;
            }
            int rows = Mathf.CeilToInt(n / (float)columns);
            var fitter = GetComponent<ContentSizeFitter>();
            // For a flexible grid, Unity's preferred width uses ceil(sqrt(n)) columns (3 for 7
            // children). Here it uses the columns that fit the current width, or n when that width
            // is zero or less.
            if (fitter != null && fitter.horizontalFit == ContentSizeFitter.FitMode.PreferredSize)
                ((RectTransform)transform).sizeDelta = new Vector2(padding.horizontal + columns * cellSize.x + (columns - 1) * spacing.x, ((RectTransform)transform).sizeDelta.y);

            for (int i = 0; i < n; i++)
            {
                int col = startAxis == Axis.Horizontal ? i % columns : i / rows;
                int row = startAxis == Axis.Horizontal ? i / columns : i % rows;
                var rect = children[i];
                rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
                rect.sizeDelta = cellSize;
                rect.anchoredPosition = new Vector2(
                    padding.left + col * (cellSize.x + spacing.x) + cellSize.x * rect.pivot.x,
                    -(padding.top + row * (cellSize.y + spacing.y) + cellSize.y * (1f - rect.pivot.y)));
            }
        }
    }

    // Sizes its rect to what the layout group beside it needs (applied when that group lays out).
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained = 0, PreferredSize = 2 }

        public FitMode horizontalFit { get; set; }
    }
}
