/*
 * Deferred event bus: SendEvent only queues a signal and its argument, and Run delivers queued
 * events in send order to the listeners registered for that signal. Listeners are keyed by an
 * owner object per signal, so an owner has at most one handler per signal and can be removed from
 * one signal or from all of them. A handler that throws is logged, and the remaining handlers
 * still run. EventInvokeObject and the SimpleObject types are holders that bundle values, such as
 * event arguments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace WelsaRix
{
    public class EventInvokeObject
    {
        private EventInvokeObject()
        {

        }

        public EventInvokeObject(EventManager.EventFunc func, object arg)
        {
            this.func = func;
            this.arg = arg;
        }

        public EventManager.EventFunc func;
        public object arg;
    }

    public class EventObject
    {
        private EventObject()
        {

        }

        public EventObject(EventSignal signal, object arg)
        {
            this.signal = signal;
            this.arg = arg;
        }

        public EventSignal signal;
        public object arg;
    }

    public class SimpleObject<T> : DataObject
    {
        public T val;
        public SimpleObject(T val)
        {
            this.val = val;
        }
    }

	public class SimpleObject<T, V> : DataObject
	{
		public T val0;
		public V val1;
		public SimpleObject(T val0, V val1)
		{
			this.val0 = val0;
			this.val1 = val1;
		}
	}

	public class EventManager : Manager
    {
		private static EventManager s_instance = null;
		public static EventManager Instance
		{
			get
			{
				return s_instance;
			}
		}

		public delegate void EventFunc(object arg);

        /// <summary>
        /// Maps each signal to its owner-to-handler map; inner maps are created on first lookup and
        /// never removed.
        /// </summary>
        private Dictionary<EventSignal, Dictionary<object, EventFunc>> _listeners = new Dictionary<EventSignal, Dictionary<object, EventFunc>>();
        private Queue<EventObject> _eventQueue = new Queue<EventObject>();
        private List<EventManager.EventFunc> _funcsToCall = new List<EventFunc>();

        public override void Init()
        {
			if (s_instance != null)
			{
				return;
			}
			s_instance = this;
		}

        public override void Run()
        {
            while (this._eventQueue.Count > 0)
            {
                EventObject eObj = this._eventQueue.Dequeue();
                // The loop runs until the queue is empty, so events sent by handlers during
                // delivery are handled in the same Run call.
                this._RealSendEvent(eObj.signal, eObj.arg);
            }
        }

		private Dictionary<object, EventFunc> _GetEventListeners(EventSignal signal)
        {
			Dictionary<object, EventFunc> dic;
			if (!this._listeners.TryGetValue(signal, out dic))
			{
				dic = new Dictionary<object, EventFunc>();
				this._listeners.Add(signal, dic);
			}
            return dic;
        }

		public void RegisterEvent(object obj, EventSignal signal, EventFunc func)
        {
			// Registering the same owner twice for one signal throws from Dictionary.Add.
			Dictionary<object, EventFunc> dic = s_instance._GetEventListeners(signal);
			dic.Add(obj, func);
        }

        public void UnregisterEvent(object obj)
        {
            foreach (KeyValuePair<EventSignal, Dictionary<object, EventFunc>> pair in this._listeners)
            {
                Dictionary<object, EventFunc> dic = pair.Value;
                dic.Remove(obj);
            }
        }

		public void UnregisterEvent(object obj, EventSignal signal)
		{
			Dictionary<object, EventFunc> dic;
			if (this._listeners.TryGetValue(signal, out dic))
			{
				dic.Remove(obj);
			}
		}

        // If coming from another thread both SendEvent and _RealSendEvent could be called at the same time
        public void SendEvent(EventSignal signal, object arg = null)
        {
            this._eventQueue.Enqueue(new EventObject(signal, arg));
        }

		public int GetListenersCount(EventSignal signal)
		{
			// Asking about an unseen signal creates an empty entry for it and returns 0.
			Dictionary<object, EventFunc> dic = this._GetEventListeners(signal);
			return dic.Count;
		}

        // If coming from another thread both SendEvent and _RealSendEvent could be called at the same time
		private void _RealSendEvent(EventSignal signal, object arg)
		{
			Dictionary<object, EventFunc> dic = _GetEventListeners(signal);

			foreach (KeyValuePair<object, EventFunc> pair in dic)
			{
				// Handlers are copied first, so a handler that registers or unregisters listeners
				// does not change the dictionary being enumerated.
				this._funcsToCall.Add(pair.Value);
			}

			int size = this._funcsToCall.Count;
			for (int i = 0; i < size; i++)
			{
				try
				{
					this._funcsToCall[i](arg);
				}
				catch (Exception e)
				{
					// avoid crash if event is badly called
					Debug.LogError("EventManager: " + e.Message + " with event " + signal);
				}
			}
            // Clearing the shared list leaves it empty for the next event.
            this._funcsToCall.Clear();
        }
    }
}
