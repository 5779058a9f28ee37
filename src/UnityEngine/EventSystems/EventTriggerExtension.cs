using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public static class EventTriggerExtension
    {
        /// <summary>
        /// added new component type event trigger to target game object
        /// </summary>
        /// <param name="gameObject">target game object</param>
        /// <returns>return new instance of event trigger</returns>
        public static EventTrigger GetEventTrigger(this GameObject gameObject)
        {
            // Reuses the existing trigger so repeated calls do not stack components.
            var eventTrigger =  gameObject.GetComponent<EventTrigger>();
            if (eventTrigger == null)
                eventTrigger = gameObject.AddComponent<EventTrigger>();
            return eventTrigger;
        }

        /// <summary>
        /// added new component type event trigger to target game object
        /// </summary>
        /// <param name="gameObject">target game object</param>
        /// <returns>return new instance of event trigger</returns>
        public static EventTrigger ClearEventTrigger(this GameObject gameObject)
        {
            // Despite its name this does not remove any entries; it returns the trigger, adding
            // one if absent.
            var eventTrigger =  gameObject.GetComponent<EventTrigger>();
            if (eventTrigger == null)
                eventTrigger = gameObject.AddComponent<EventTrigger>();
            return eventTrigger;
        }

        /// <summary>
        /// added event listener to trigger component.
        /// </summary>
        /// <param name="trigger">target trigger component</param>
        /// <param name="eventType">target event type</param>
        /// <param name="callback">callback function to action when event trigger raised </param>
        public static void AddEventListener(this EventTrigger trigger, EventTriggerType eventType, UnityAction<BaseEventData> callback)
        {
            if (trigger == null)
                return;
            // A trigger with no list gets an empty one so the new entry can be appended.
            if (trigger.triggers == null)
                trigger.triggers = new List<EventTrigger.Entry>();
            EventTrigger.Entry entry = null;
            // Always true, so every call appends a new entry even when one for the same event type
            // exists.
            if (entry == null)
            {
                entry = new EventTrigger.Entry();
                entry.eventID = eventType;
                entry.callback = new EventTrigger.TriggerEvent();
                trigger.triggers.Add(entry);
            }
            // Each call adds one listener; calling twice for the same event runs the callback
            // twice.
            entry.callback.AddListener(callback);
        }
    }
}
