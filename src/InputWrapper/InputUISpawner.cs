/*
 * Keeps at most one on-screen input control as a child of this object, built from the prefab the
 * input controller picks, and swaps it whenever the selected index changes.
 */
using UnityEngine;
using Dordevel.Helpers.Singletons;

namespace InputWrapper
{
    public class InputUISpawner : MonoBehaviour
    {
	    //====================================================================
	    //
	    //====================================================================
	    private InputDirectionProvider directionProvider;

	    //====================================================================
	    //
	    //====================================================================
	    private void Awake()
	    {
		    InputController input = InputController.Instance;
		    input.OnDirectionProviderIndexChanged.AddListener(OnDirectionProviderChanged);

		    // Called once directly so the current choice appears without waiting for a change
		    // event.
		    OnDirectionProviderChanged(input.DirectionProviderIndex);
	    }

	    //--------------------------------------------------------------------
	    //
	    //--------------------------------------------------------------------
	    private void OnDirectionProviderChanged(int index)
	    {
		    if (directionProvider)
		    {
			    // The old control is destroyed first, so a missing prefab for the new index leaves
			    // no control at all.
			    Destroy(directionProvider.gameObject);
		    }

		    InputDirectionProvider providerPrefab = InputController.Instance.GetDirectionProviderPrefab(index);
		    if (providerPrefab)
		    {
			    directionProvider = Instantiate(providerPrefab, transform);
		    }
	    }
    }
}
