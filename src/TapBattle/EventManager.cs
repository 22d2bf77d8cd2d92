/*
 * A type-keyed publish/subscribe hub: a listener registers in EventRegister under its event type
 * T, and EventManager.TriggerEvent looks up the list for the static type T of the event it is
 * given and calls OnEvent on each listener in the order they registered. The registry is one
 * static dictionary shared by the whole program, so a listener stays in it until it calls
 * StopEventListener. The structs that follow are the event payloads passed by value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TapBattle
{
    /// <summary>
    /// Base of every EventListener, so that listeners of all event types share one registry.
    /// </summary>
    public interface EventListenerBase
    {
    }

    /// <summary>
    /// The listeners of each event type, in the order they started listening.
    /// </summary>
    public static class EventRegister
    {
        /// <summary>
        /// Keyed by the generic argument, not by the runtime type of an event, so
        /// TriggerEvent&lt;object&gt; would find no listener of GameEvent.
        /// </summary>
        internal static readonly Dictionary<Type, List<EventListenerBase>> listeners = new Dictionary<Type, List<EventListenerBase>>();

        public static void StartEventListener<T>(EventListener<T> listener)
        {
            List<EventListenerBase> list;
            if (!listeners.TryGetValue(typeof(T), out list))
            {
                list = new List<EventListenerBase>();
                listeners[typeof(T)] = list;
            }
            // Registering the same listener twice leaves one entry, so it is called once per
            // event.
            if (!list.Contains(listener))
            {
                list.Add(listener);
            }
        }

        public static void StopEventListener<T>(EventListener<T> listener)
        {
            List<EventListenerBase> list;
            if (listeners.TryGetValue(typeof(T), out list))
            {
                // Removing an absent listener does nothing; the emptied list stays in the
                // dictionary.
                list.Remove(listener);
            }
        }
    }

    public static class EventManager
    {
        /// <summary>
        /// Hands the event to every listener of its type; a listener may stop listening meanwhile.
        /// </summary>
        public static void TriggerEvent<T>(T newEvent)
        {
            List<EventListenerBase> list;
            if (!EventRegister.listeners.TryGetValue(typeof(T), out list))
            {
                return;
            }
            // Iterating a snapshot lets a listener stop or start listening during dispatch without
            // breaking the loop; a listener added meanwhile first hears the next event. The cast
            // holds because only EventListener<T> objects are stored under typeof(T).
            foreach (EventListenerBase listener in list.ToArray())
            {
                ((EventListener<T>)listener).OnEvent(newEvent);
            }
        }
    }

    public struct GameEvent
    {
        public string EventName;

        public GameEvent(string eventName)
        {
            EventName = eventName;
        }
    }

    public struct ChallengeEndingEvent
    {
        public ChallengeEndingEventType eventType;

        public ChallengeEndingEvent(ChallengeEndingEventType eventType)
        {
            this.eventType = eventType;
        }
    }

    public struct ComboGainEvent
    {
        public int combo;

        public ComboGainEvent(int combo)
        {
            this.combo = combo;
        }
    }

    public struct GiftBoxChangingEvent
    {
        public int giftBox;

        public GiftBoxChangingEvent(int giftBox)
        {
            this.giftBox = giftBox;
        }
    }

    public struct CollectingItemEvent
    {
        public int itemType;
        public GameObject item;

        public CollectingItemEvent(int itemType, GameObject item)
        {
            this.itemType = itemType;
            this.item = item;
        }
    }
}
