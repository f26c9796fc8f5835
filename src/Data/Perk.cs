/*
 * Defines an asset for one timed perk. The serialized kind picks which single effect applies. Each
 * effect field is tagged with the kind it belongs to. OnValidate returns the other fields to
 * neutral values (ratios 1, delta 0, no object), so callers can apply every multiplier whatever
 * the kind. Duration and icon apply to all kinds.
 */
using Dordevel.Helpers.Attributes;
using UnityEngine;

namespace Data
{
    [CreateAssetMenu(fileName = "Perk", menuName = "Data/Perk")]
    public class Perk : ScriptableObject
    {
        /// <summary>
        /// Unity serializes this as an int, so reordering remaps the saved perks.
        /// </summary>
        private enum Type
        {
            SpeedChange,
            Noclip,
            Invisible,
            CrowdSizeChange,
            RadiusChange,
            SpawnObject,
            HitRateChanage,
        }

        [SerializeField] private Perk.Type type;
        [SerializeField, ReadOnly(null, false, nameof(type), (int) Type.SpeedChange, true)] private float speedRatio = 1f;
        public float SpeedRatio => speedRatio;
        public bool NoclipMode => type == Perk.Type.Noclip;
        public bool InvisibleMode => type == Perk.Type.Invisible;
        [SerializeField, ReadOnly(null, false, nameof(type), (int) Type.CrowdSizeChange, true)] private int crowdSizeDelta;
        [SerializeField, ReadOnly(null, false, nameof(type), (int) Type.CrowdSizeChange, true)] private float crowdSizeRatio = 1f;

        /// <summary>
        /// Scales first, rounds, then adds the delta. For example, size 10 with ratio 0.33 gives
        /// RoundToInt(3.3) = 3, and a delta of 2 gives 5. With the neutral values (ratio 1, delta
        /// 0) the size comes back unchanged.
        /// </summary>
        public int ChangeCrowdSize(int size) => Mathf.RoundToInt(size * crowdSizeRatio) + crowdSizeDelta;

        [SerializeField, ReadOnly(null, false, nameof(type), (int) Type.RadiusChange, true)] private float radiusRatio = 1f;
        public float RadiusRatio => radiusRatio;

        [SerializeField, ReadOnly(null, false, nameof(type), (int) Type.SpawnObject, true)] private GameObject objectToSpawn;
        public GameObject ObjectToSpawn => objectToSpawn;

        [SerializeField, ReadOnly(null, false, nameof(type), (int) Type.HitRateChanage, true)] private float hitRateRatio = 1f;
        public float HitRateRatio => hitRateRatio;

        [SerializeField, Range(0, 10)] private float duration = 5f;
        public float Duration => duration;

        [SerializeField] private Sprite icon;
        public Sprite Icon => icon;

        /// <summary>
        /// Runs when the asset is edited. It clears every effect value that does not match the
        /// selected kind, so a value typed in for an earlier kind cannot stay active after the kind
        /// is switched. Noclip and Invisible have no fields, so choosing either resets all of them.
        /// </summary>
        private void OnValidate()
        {
            if (type != Perk.Type.SpeedChange) speedRatio = 1f;
            if (type != Perk.Type.CrowdSizeChange)
            {
                crowdSizeDelta = 0;
                crowdSizeRatio = 1;
            }

            if (type != Perk.Type.SpawnObject) objectToSpawn = null;
            if (type != Perk.Type.RadiusChange) radiusRatio = 1f;
            if (type != Perk.Type.HitRateChanage) hitRateRatio = 1f;
        }
    }
}
