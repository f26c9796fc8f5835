/*
 * Forwards pointer down, drag and up on this UI element to the assigned input provider as start,
 * move and stop.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace InputWrapper
{
    public class InputUITouchPad : EventTrigger
    {
        //====================================================================
        //
        //====================================================================
        [SerializeField] private InputProviderUI inputProvider;
        
        //====================================================================
        //
        //====================================================================
        public override void OnPointerDown(PointerEventData eventData)
        {
            // The base EventTrigger call runs first so entries configured on the trigger still
            // fire.
            base.OnPointerDown(eventData);
            inputProvider.OnPointerStart(eventData);
        }

        //--------------------------------------------------------------------
        //
        //--------------------------------------------------------------------
        public override void OnDrag(PointerEventData eventData)
        {
	        base.OnDrag(eventData);
	        inputProvider.OnPointerMove(eventData);
        }

        //--------------------------------------------------------------------
        //
        //--------------------------------------------------------------------
        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            // Stop passes no event data; the provider only learns that the pointer was released.
            inputProvider.OnPointerStop();
        }
    }	
}
