/*
 * Joins an input provider to the local leader. While the component is enabled, Update copies the
 * Direction of whatever provider is set on DirectionProvider into the leader's MoveDirection every
 * frame. Start switches the component off, and the gameplay's start and finish events switch it on
 * and off again, so that copying happens only during a match. The prefab list is read by index,
 * and changes to the chosen index are broadcast through OnDirectionProviderIndexChanged.
 */
using Gameplay;
using Gameplay.Units;
using UnityEngine;
using UnityEngine.Events;
using Dordevel.Helpers.Events;
using Dordevel.Helpers.Singletons;

namespace InputWrapper
{
    /// <summary>
    /// Knows the direction providers' prefabs and, while the match runs, steers the local leader
    /// by the spawned provider's direction.
    /// </summary>
    public class InputController : SingletonBehaviour<InputController>
    {
	    //====================================================================
	    //
	    //====================================================================
	    protected override bool Destroyable => true;

	    [SerializeField] private InputDirectionProvider[] directionProviders;

	    //====================================================================
	    //
	    //====================================================================
	    public readonly UnityEvent<int> OnDirectionProviderIndexChanged = new UnityEventConcrete<int>();

	    //--------------------------------------------------------------------
	    private int directionProviderIndex;
	    /// <summary>
	    /// The setter stores the value and then invokes the event with it, even when it equals the
	    /// old value. Nothing checks it against the number of prefabs.
	    /// </summary>
	    public int DirectionProviderIndex
	    {
		    get => directionProviderIndex;
		    set => OnDirectionProviderIndexChanged.Invoke(directionProviderIndex = value);
	    }

	    //--------------------------------------------------------------------
	    /// <summary>
	    /// The spawned provider, which registers itself when enabled.
	    /// </summary>
	    public InputDirectionProvider DirectionProvider { get; set; }

	    //====================================================================
	    //
	    //====================================================================
	    public InputDirectionProvider GetDirectionProviderPrefab(int index)
	    {
		    // Indexes out of range give null instead of throwing. With a single prefab, index 1 or
		    // -1 gives null.
		    return index >= 0 && index < directionProviders.Length ? directionProviders[index] : null;
	    }

	    //--------------------------------------------------------------------
	    private void Start()
	    {
		    // Steers only between the match's start and finish.
		    enabled = false;
		    // GameplayController.Instance must already exist when this Start runs, because its
		    // events are subscribed here and never unsubscribed.
		    GameplayController gameplay = GameplayController.Instance;
		    gameplay.OnStarted.AddListener(() => { enabled = true; });
		    gameplay.OnFinished.AddListener(() => { enabled = false; });
	    }

	    //--------------------------------------------------------------------
	    private void Update()
	    {
		    Unit leader = UnitsController.Instance.LocalPlayerUnit;
		    // Both checks use Unity's object truth test, so a missing or destroyed provider or
		    // leader skips the frame and MoveDirection is not written.
		    if (DirectionProvider && leader)
		    {
			    leader.MoveDirection = DirectionProvider.Direction;
		    }
	    }
    }
}
