// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI): the current event system and the selected object.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        GameObject selected;

        // The first enabled one that still exists, as in Unity.
        public static EventSystem current
        {
            get { systems.RemoveAll(s => s == null); return systems.Count > 0 ? systems[0] : null; }
        }

        public GameObject currentSelectedGameObject { get { return selected; } }

        // Selecting sends OnSelect to the new object's ISelectHandler components.
        public void SetSelectedGameObject(GameObject selected)
        {
            if (this.selected == selected) return;
            this.selected = selected;
            if (selected == null) return;
            var data = new BaseEventData(this);
            foreach (var c in selected.GetComponents<Component>())
                if (c is ISelectHandler h && c is Behaviour b && b.isActiveAndEnabled) h.OnSelect(data);
        }

        protected override void OnEnable() { if (!systems.Contains(this)) systems.Add(this); }
        protected override void OnDisable() { systems.Remove(this); }
    }
}
