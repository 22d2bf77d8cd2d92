/*
 * Callback delegate types for request outcomes: failure passes a reason plus error text, success
 * passes response text.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace TapBattle.Networking
{
    public delegate void OnError(string reason, string responseError);
    public delegate void OnSuccess(string responseSuccess); 
}
