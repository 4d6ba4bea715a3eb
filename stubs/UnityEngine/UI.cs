// Stand-in for Unity UI (UnityEngine.UI), its event system (UnityEngine.EventSystems) and UnityEvent
// (UnityEngine.Events). Components keep the values the plug-ins set; there is no layout or drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> calls = new List<Delegate>();
        public void RemoveAllListeners() => calls.Clear();
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() { foreach (UnityAction call in calls.ToArray()) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
    }

    public class EventSystem : UIBehaviour
    {
        /// <summary>
        /// EventSystem.current is set only by the first event system to wake and is never cleared
        /// in this stub, unlike Unity, where enabling and disabling event systems changes it.
        /// </summary>
        public static EventSystem current { get; private set; }
        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// Only stores the selection in this stub, while Unity also sends deselect and select
        /// events to the old and new objects.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        private void Awake() { if (current == null) current = this; }
    }

    public class StandaloneInputModule : UIBehaviour { }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        /// <summary>
        /// Empty in this stub, while in Unity it marks the layout, vertices and material for
        /// rebuild.
        /// </summary>
        public virtual void SetAllDirty() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite;
        public Type type;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
        public TextAnchor alignment;
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        public Transition transition = Transition.ColorTint;
        /// <summary>
        /// Starts all-zero in this stub, unlike Unity's Selectable, which starts with its default
        /// color block.
        /// </summary>
        public ColorBlock colors;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    /// <summary>Shared by the legacy and TMP input fields: focused once activated, until something else is selected.</summary>
    public abstract class FocusableField : Selectable
    {
        [NonSerialized] private bool m_Focused;
        public bool isFocused => m_Focused && gameObject.activeInHierarchy && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;

        public void ActivateInputField()
        {
            m_Focused = true;
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class InputField : FocusableField { }

    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public Direction direction;
        public RectTransform handleRect;
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        public RectTransform content, viewport;
        public bool horizontal = true, vertical = true;
        public float scrollSensitivity = 1f;
        public MovementType movementType = MovementType.Elastic;
        public Scrollbar verticalScrollbar;
        public ScrollbarVisibility verticalScrollbarVisibility;
        public float verticalScrollbarSpacing;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset(0, 0, 0, 0);
        public TextAnchor childAlignment;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childControlWidth, childControlHeight;
        public bool childForceExpandWidth = true, childForceExpandHeight = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class LayoutElement : UIBehaviour
    {
        public float minWidth = -1f, preferredWidth = -1f, preferredHeight = -1f, flexibleWidth = -1f;
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode verticalFit;
    }

    public class RectMask2D : UIBehaviour { }

    public class Outline : UIBehaviour
    {
        public Color effectColor;
        public Vector2 effectDistance;
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new Vector2(800f, 600f);
        public float matchWidthOrHeight;
    }

    public class GraphicRaycaster : UIBehaviour { }
}
