// Stand-in for the Unity engine (UnityEngine.EventSystems.EventSystem): the scene's event system, holding the selected
// object. A scene always held one: EventSystem.current finds the live one or builds one kept across scenes.
// Pointer input comes from StandInPointer.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static EventSystem s_Current;
        /// <summary>
        /// Never null here: one is built when none is live; Unity's gives null then.
        /// </summary>
        public static EventSystem current
        {
            get
            {
                if (s_Current == null)
                {
                    s_Current = FindObjectOfType<EventSystem>();
                    if (s_Current == null)
                    {
                        var go = new GameObject("EventSystem");
                        DontDestroyOnLoad(go);
                        s_Current = go.AddComponent<EventSystem>();
                    }
                }
                return s_Current;
            }
            set { s_Current = value; }
        }

        GameObject m_Selected;
        bool m_SelectionGuard;
        public GameObject currentSelectedGameObject { get { return m_Selected; } }
        public GameObject lastSelectedGameObject { get; private set; }

        // The object under the finger that StandInPointer pressed last (null: the press was on nothing).
        internal GameObject pointerOverObject;

        protected override void OnEnable() { base.OnEnable(); if (s_Current == null) s_Current = this; }
        protected override void OnDisable() { if (s_Current == this) s_Current = null; base.OnDisable(); }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard) return;
            if (selected == m_Selected) return;
            m_SelectionGuard = true;
            ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.deselectHandler);
            lastSelectedGameObject = m_Selected;
            m_Selected = selected;
            ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.selectHandler);
            m_SelectionGuard = false;
        }
        /// <summary>
        /// pointerId is ignored here; Unity asks the input module about that pointer.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId) { return pointerOverObject != null; }
        public bool IsPointerOverGameObject() { return pointerOverObject != null; }

        // The objects under the pointer: the pressed UI object and its UI parents, nearest first, or the pressed object of the
        // world (a physics raycaster's hit); no geometry is kept.
        public void RaycastAll(PointerEventData eventData, System.Collections.Generic.List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            int depth = 0;
            for (var t = pointerOverObject != null ? pointerOverObject.transform : null; t != null; t = t.parent)
            {
                if (!(t is RectTransform) && raycastResults.Count > 0) break;
                raycastResults.Add(new RaycastResult { gameObject = t.gameObject, module = null, depth = depth++, index = raycastResults.Count, screenPosition = eventData.position, worldPosition = t.position });
            }
        }

        public override string ToString() { return "<b>Selected:</b>" + currentSelectedGameObject; }
    }
}
