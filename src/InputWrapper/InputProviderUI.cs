using UnityEngine;
using UnityEngine.EventSystems;

namespace InputWrapper
{
    /// <summary>
    /// Direction from the press point to the pointer while it is held; zero once released.
    /// </summary>
    public class InputProviderUI : InputDirectionProvider
    {
	    private Vector2 pressPosition;

	    public void OnPointerStart(PointerEventData eventData)
	    {
		    pressPosition = eventData.position;
	    }

	    public void OnPointerMove(PointerEventData eventData)
	    {
		    Direction = (eventData.position - pressPosition).normalized;
	    }

	    public void OnPointerStop()
	    {
		    Direction = Vector2.zero;
	    }
    }
}
