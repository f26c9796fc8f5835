using UnityEngine;

namespace InputWrapper
{
    /// <summary>
    /// A direction provider's UI: the direction it gives the input controller.
    /// </summary>
    public class InputDirectionProvider : MonoBehaviour
    {
	    public Vector2 Direction { get; protected set; }

	    protected virtual void OnEnable()
	    {
		    InputController.Instance.DirectionProvider = this;
	    }
    }
}
