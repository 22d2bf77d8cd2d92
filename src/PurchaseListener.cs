/*
 * Keeps one static list of purchase observers and forwards purchase successes, failures and
 * product-initialisation events to each of them, in the order they registered. Observers stay in
 * the list until unregister or unregisterAll removes them, so each one must remove itself when it
 * goes away.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class PurchaseListener
{
    static List<PurchaseObserver> observers = new List<PurchaseObserver>();

    public static void register(PurchaseObserver observer)
    {
        // The duplicate check stops an observer that registers twice from getting every event
        // twice.
        if (observers.IndexOf(observer) < 0)
        {
            observers.Add(observer);
        }
    }

    public static void unregister(PurchaseObserver observer)
    {
        observers.Remove(observer);
    }

    public static void unregisterAll()
    {
        observers.Clear();
    }

    public static void notifyOnPurchaseSuccess(string productId)
    {
        foreach (PurchaseObserver observer in observers)
        {
            observer.onPurchaseSuccess(productId);
        }
    }

    public static void notifyOnPurchaseFailure(Product i, PurchaseFailureReason p)
    {
        foreach (PurchaseObserver observer in observers)
        {
            observer.onPurchaseFailure(i, p);
        }
    }

    public static void notifyOnProductInited()
    {
        Debug.Log("PurchaseListener.notifyOnProductInited");
        foreach (PurchaseObserver observer in observers)
        {
            observer.onProductInited();
        }
    }
}
