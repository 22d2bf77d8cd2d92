/*
 * Generic listener contract: implementers take events of type T through OnEvent and also implement
 * EventListenerBase.
 */
using UnityEngine;

namespace TapBattle
{
    public interface EventListener<T> : EventListenerBase
    { 
        void OnEvent(T newEvent);
    }        
}
