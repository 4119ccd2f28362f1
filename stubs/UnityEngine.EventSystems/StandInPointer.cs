// Stand-in only (no such class in Unity): the device's touch for the player and tests. It sends pointer input straight to a
// named object as Unity's input module would after its raycast: enter, down, potential drag, drag, up, click, drop, exit,
// each to the object's handlers or the first parent that handles it. Button, Toggle, InputField... react through their own
// handlers. The touch is Input's finger too (its touch and mouse: pressed at the object's place on the screen, moved,
// released), and a tap holds the press for a frame, as a finger does; the pressed object stays under the finger (the
// EventSystem's raycast) until the next press. The project's code never calls it.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public static class StandInPointer
    {
        static PointerEventData s_Data;
        static readonly List<GameObject> s_Entered = new List<GameObject>();

        public static void Click(GameObject target)
        {
            Down(target);
            StandIn.EngineLoop.RunFrames(1);
            Up();
        }

        public static PointerEventData Down(GameObject target) { return Down(target, ScreenPointOf(target)); }

        public static PointerEventData Down(GameObject target, Vector2 screenPosition)
        {
            if (s_Data != null) Up();
            if (target != null && Blocked(target)) target = null;
            Input.PressFinger(screenPosition);
            var es = EventSystem.current;
            var data = new PointerEventData(es);
            data.button = PointerEventData.InputButton.Left;
            data.pointerId = -1;
            data.m_Camera = CameraOf(target);
            data.position = screenPosition;
            data.pressPosition = screenPosition;
            data.delta = Vector2.zero;
            var hit = new RaycastResult { gameObject = target, screenPosition = screenPosition, worldPosition = target != null ? target.transform.position : Vector3.zero };
            data.pointerCurrentRaycast = hit;
            data.pointerPressRaycast = hit;
            data.eligibleForClick = true;
            data.clickCount = 1;
            data.clickTime = Time.unscaledTime;
            s_Data = data;
            // a press anywhere but on the selected object (or on nothing) drops the selection, as Unity's input module does
            var selectable = ExecuteEvents.GetEventHandler<ISelectHandler>(target);
            if (selectable != es.currentSelectedGameObject) es.SetSelectedGameObject(null, data);
            es.pointerOverObject = target;
            if (target == null) return data;

            Enter(target, data);

            var pressed = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
            if (pressed == null) pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            data.pointerPress = pressed;
            data.rawPointerPress = target;
            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target);
            if (data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
            return data;
        }

        // Moves the pressed pointer: the first move begins a drag on the object that handles drags.
        public static void Move(Vector2 screenPosition)
        {
            var data = s_Data;
            if (data == null) return;
            data.delta = screenPosition - data.position;
            data.position = screenPosition;
            Input.MoveFinger(screenPosition);
            if (data.pointerDrag == null) return;
            if (!data.dragging)
            {
                // the drag begins where the press was (no threshold is lost), then moves to the new place
                data.position = data.pressPosition;
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                data.position = screenPosition;
                data.dragging = true;
            }
            if (data.pointerPress != data.pointerDrag)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                data.eligibleForClick = false;
                data.pointerPress = null;
                data.rawPointerPress = null;
            }
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
        }

        public static void Up() { Up(s_Data != null ? s_Data.pointerCurrentRaycast.gameObject : null); }

        // Releases the pointer over the given object (where a drag ends; a click needs the pressed object).
        public static void Up(GameObject over)
        {
            var data = s_Data;
            if (data == null) return;
            s_Data = null;
            Input.ReleaseFinger(data.position);
            data.delta = Vector2.zero;
            var hit = data.pointerCurrentRaycast;
            hit.gameObject = over;
            data.pointerCurrentRaycast = hit;

            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick)
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
            else if (data.pointerDrag != null && data.dragging)
                ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.dropHandler);
            data.eligibleForClick = false;
            data.pointerPress = null;
            data.rawPointerPress = null;
            if (data.pointerDrag != null && data.dragging)
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
            data.dragging = false;
            data.pointerDrag = null;

            foreach (var go in s_Entered) ExecuteEvents.Execute(go, data, ExecuteEvents.pointerExitHandler);
            s_Entered.Clear();
            data.pointerEnter = null;
            data.hovered.Clear();
        }

        // A press at 'from', a drag in 'steps' moves to 'to' (a frame each, as a finger moves), and a release over the object
        // (or over the one where the drag ends).
        public static void Drag(GameObject target, Vector2 from, Vector2 to, GameObject over = null) { Drag(target, from, to, 5, over); }

        public static void Drag(GameObject target, Vector2 from, Vector2 to, int steps, GameObject over = null)
        {
            Down(target, from);
            StandIn.EngineLoop.RunFrames(1);
            for (int i = 1; i <= steps; i++) { Move(Vector2.Lerp(from, to, (float)i / steps)); StandIn.EngineLoop.RunFrames(1); }
            Up(over ?? target);
        }

        // Typing into an InputField (on the object or a parent): its text becomes the given one, then editing ends.
        public static void Type(GameObject target, string text)
        {
            var fields = target != null ? target.GetComponentsInParent<UnityEngine.UI.InputField>() : new UnityEngine.UI.InputField[0];
            var field = fields.Length > 0 ? fields[0] : null;
            if (field == null) return;
            Click(field.gameObject);
            field.text = text;
            field.DeactivateInputField();
        }

        // Under a CanvasGroup that does not block raycasts, the pointer passes through (Unity's raycast misses it).
        static bool Blocked(GameObject target)
        {
            foreach (var g in target.GetComponentsInParent<CanvasGroup>())
            {
                if (!g.enabled) continue;
                if (!g.blocksRaycasts) return true;
                if (g.ignoreParentGroups) break;
            }
            return false;
        }

        static void Enter(GameObject target, PointerEventData data)
        {
            s_Entered.Clear();
            for (var t = target.transform; t != null; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
                s_Entered.Add(t.gameObject);
                data.hovered.Add(t.gameObject);
            }
            data.pointerEnter = target;
        }

        // The camera that shows the object: none for a UI object under an overlay canvas (its position is on the screen),
        // else its canvas's camera or the main camera.
        static Camera CameraOf(GameObject target)
        {
            if (target == null) return null;
            if (target.transform is RectTransform)
            {
                var canvases = target.GetComponentsInParent<Canvas>(true);
                var canvas = canvases.Length > 0 ? canvases[canvases.Length - 1] : null;
                if (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay || (canvas.renderMode == RenderMode.ScreenSpaceCamera && canvas.worldCamera == null))
                    return null;
                if (canvas.worldCamera != null) return canvas.worldCamera;
            }
            return Camera.main;
        }

        // Where the object appears on the screen.
        public static Vector2 ScreenPointOf(GameObject target)
        {
            if (target == null) return Vector2.zero;
            var pos = target.transform.position;
            var cam = CameraOf(target);
            return cam != null ? (Vector2)cam.WorldToScreenPoint(pos) : new Vector2(pos.x, pos.y);
        }
    }
}
