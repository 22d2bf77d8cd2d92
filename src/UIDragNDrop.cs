using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// What a drag on a UIDragNDropListener is handed to.
/// </summary>
public interface UIDragNDropHandler
{
    void onBeginDrag(PointerEventData eventData);
    void onDrag(PointerEventData eventData);
    void onDrop(PointerEventData eventData);
}

/// <summary>
/// Takes the drag events of its object and hands them to its handler.
/// </summary>
public class UIDragNDropListener : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public UIDragNDropHandler handler;

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (handler != null) handler.onBeginDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (handler != null) handler.onDrag(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (handler != null) handler.onDrop(eventData);
    }
}
