// Stand-in engine: the part of EngineHost (the one class of non-Unity members) that stands in for
// the mouse and keyboard over the UI, for the stand-in player's click, rclick, type and drag
// commands and for the tests. Each call sends at once the events that Unity's EventSystem sends for
// that gesture, to the object named (there is no raycast). The mouse button is also pressed in
// Input for the next frame, as the game sees it during a real click.
using System.Collections.Generic;
using TMPro;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        static GameObject s_Hovered;
        static bool s_OverUI, s_UIHooked;

        /// <summary>EventSystem.IsPointerOverGameObject: from PointerEnter, Click or Drag until the
        /// mouse moves to a point of the world (SetMousePosition).</summary>
        /// <summary>The pointer is on a UI object that still exists (a scene change takes it away).</summary>
        internal static bool PointerOverUI => s_OverUI && s_Hovered != null;

        /// <summary>Moves the pointer onto a UI object: OnPointerExit to the objects it leaves, then
        /// OnPointerEnter to the target and each parent it was not already over. The mouse position
        /// becomes the target's position. False (and nothing sent) if the object is inactive or under
        /// a CanvasGroup that does not block raycasts.</summary>
        public static bool PointerEnter(GameObject target)
        {
            if (!Reachable(target)) return false;
            Hover(target, Pointer(target, 0));
            Input.mousePosition = ScreenPoint(target);
            return true;
        }

        /// <summary>A click with mouse button 0 (left), 1 (right) or 2 (middle): pointer enter, then a
        /// press (the selection is cleared unless the target is the selected object, OnPointerDown to
        /// the first handler up the hierarchy; a Selectable selects itself on a left press), a release
        /// (OnPointerUp to that handler) and OnPointerClick to the first click handler up the
        /// hierarchy, which raises Button.onClick or flips a Toggle. False if not reachable.</summary>
        public static bool Click(GameObject target, int button = 0)
        {
            if (!PointerEnter(target)) return false;
            Input.Press(KeyCode.Mouse0 + button);
            PointerEventData e = Pointer(target, button);
            GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            Press(target, e);
            ExecuteEvents.Execute(e.pointerPress, e, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(clickHandler, e, ExecuteEvents.pointerClickHandler);
            return true;
        }

        /// <summary>Types into the object's TMP_InputField: the field is activated (selected in the
        /// EventSystem, focused, its text all selected), then the characters arrive one by one, the
        /// first replacing the text, each raising onValueChanged; characterLimit stops the typing.
        /// False if there is no reachable, interactable input field.</summary>
        public static bool Type(GameObject target, string text)
        {
            TMP_InputField field = target != null ? target.GetComponent<TMP_InputField>() : null;
            if (field == null || !Reachable(target) || !field.IsActive() || !field.IsInteractable()) return false;
            field.ActivateInputField();
            if (string.IsNullOrEmpty(text)) field.text = "";
            for (int i = 0; i < (text?.Length ?? 0); i++)
            {
                string next = (i == 0 ? "" : field.text) + text[i];
                if (field.characterLimit > 0 && next.Length > field.characterLimit) break;
                field.text = next;
            }
            return true;
        }

        /// <summary>A left-button drag from one object to another: press on the first, the pointer moves
        /// to the second (exit and enter events), OnBeginDrag and OnDrag (delta = the move) to the first
        /// drag handler up from the start, OnPointerUp to the pressed object, then OnDrop to the first
        /// drop handler up from the second object and OnEndDrag. False if either is not reachable.</summary>
        public static bool Drag(GameObject from, GameObject to)
        {
            if (!Reachable(to) || !PointerEnter(from)) return false;
            Input.Press(KeyCode.Mouse0);
            PointerEventData e = Pointer(from, 0);
            Press(from, e);
            e.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(from);
            Hover(to, e);
            Input.mousePosition = ScreenPoint(to);
            e.delta = ScreenPoint(to) - e.position;
            e.position = ScreenPoint(to);
            if (e.pointerDrag != null)
            {
                ExecuteEvents.Execute(e.pointerDrag, e, ExecuteEvents.beginDragHandler);
                e.dragging = true;
                ExecuteEvents.Execute(e.pointerDrag, e, ExecuteEvents.dragHandler);
            }
            ExecuteEvents.Execute(e.pointerPress, e, ExecuteEvents.pointerUpHandler);
            if (e.dragging)
            {
                ExecuteEvents.ExecuteHierarchy(to, e, ExecuteEvents.dropHandler);
                ExecuteEvents.Execute(e.pointerDrag, e, ExecuteEvents.endDragHandler);
            }
            return true;
        }

        /// <summary>The mouse left the UI: OnPointerExit to the object it was over and its parents.</summary>
        static partial void PointerMovedOffUI()
        {
            if (s_OverUI) Hover(null, Pointer(null, 0));
        }

        static bool Reachable(GameObject go) => go != null && go.activeInHierarchy && CanvasGroup.Allows(go, true);
        static Vector2 ScreenPoint(GameObject go) => go != null ? (Vector2)go.transform.position : (Vector2)Input.mousePosition;

        static PointerEventData Pointer(GameObject target, int button) => new PointerEventData(EventSystem.current)
        {
            button = (PointerEventData.InputButton)button, position = ScreenPoint(target), pointerEnter = target, clickCount = 1,
        };

        static void Press(GameObject target, PointerEventData e)
        {
            EventSystem es = EventSystem.current;
            if (es != null && ExecuteEvents.GetEventHandler<ISelectHandler>(target) != es.currentSelectedGameObject) es.SetSelectedGameObject(null, e);
            e.pointerPress = ExecuteEvents.ExecuteHierarchy(target, e, ExecuteEvents.pointerDownHandler)
                ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
        }

        static void Hover(GameObject target, PointerEventData e)
        {
            if (!s_UIHooked)
            {
                s_UIHooked = true;
                ResetHooks.Add(() => { s_Hovered = null; s_OverUI = false; });
            }
            List<GameObject> left = Chain(s_Hovered), entered = Chain(target);
            foreach (GameObject go in left)
                if (!entered.Contains(go)) ExecuteEvents.Execute(go, e, ExecuteEvents.pointerExitHandler);
            foreach (GameObject go in entered)
                if (!left.Contains(go)) ExecuteEvents.Execute(go, e, ExecuteEvents.pointerEnterHandler);
            s_Hovered = target;
            s_OverUI = target != null;
        }

        static List<GameObject> Chain(GameObject go)
        {
            var chain = new List<GameObject>();
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent) chain.Add(t.gameObject);
            return chain;
        }
    }
}
