/*
 * Drives a slide's show or hide state through the Animator's "Show" bool, and raises OnShown with
 * this slide whenever NotifyShown is called.
 */
using UnityEngine;
using UnityEngine.Events;
using Dordevel.Helpers.Events;

namespace UI
{
    [RequireComponent(typeof(Animator))]
    public class IntroSlide : MonoBehaviour
    {
        public readonly UnityEvent<IntroSlide> OnShown = new UnityEventConcrete<IntroSlide>();
        
        /// <summary>
        /// Hashing once lets each IsShow access skip a string lookup.
        /// </summary>
        private readonly int paramShow = Animator.StringToHash("Show");
        private Animator anim;

        public bool IsShow
        {
            // anim is assigned in Awake, so IsShow must not be used before Awake runs.
            get { return anim.GetBool(paramShow); }
            set { anim.SetBool(paramShow, value); }
        }

        void Awake()
        {
            anim = GetComponent<Animator>();
        }

        public void NotifyShown()
        {
            OnShown.Invoke(this);
        }
    }
}
