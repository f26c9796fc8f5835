/*
 * Grants groups of skins to the local user once each group's unlock rule is met. Each serialized
 * group has either no condition, which makes it initial content granted in full during Init, or
 * one of three conditions: uses of a skin kind, player rank or games won. Conditioned groups are
 * checked again each time the gameplay controller raises its initialized event. A check walks the
 * groups in inspector order and stops at the first group it delivers, so callers loop or call
 * again to grant more. GetCondition lets other code read which condition unlocks a given skin.
 */
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.Skins;
using UnityEngine;
using Dordevel;
using Dordevel.Helpers.Attributes;
using Dordevel.Helpers.Singletons;

namespace Gameplay
{
    public class ContentController : SingletonScriptableObject<ContentController>
    {
        //====================================================================
        //
        //====================================================================
        [SerializeField]
        private SkinContent[] skins;
        
        //====================================================================
        //
        //====================================================================
        public void Init(GameplayController gameplay)
        {
	        // Conditioned groups are rechecked each time gameplay raises OnInitialized, with at
	        // most one group delivered per raise.
	        gameplay.OnInitialized.AddListener(OnGameplayInitialized);
	        // Each pass delivers at most one initial group and returns true, so this empty loop
	        // repeats until a pass finds no initial group left to deliver.
	        while (CheckAndDeliver(true)) { }
        }

        //--------------------------------------------------------------------
        public void OnGameplayInitialized(GameplayController gameplay)
        {
	        // Delivers the first conditioned group in order that is satisfied and not yet fully
	        // owned, if there is one.
	        CheckAndDeliver();
        }
        
        //--------------------------------------------------------------------
        public DeliveryCondition GetCondition(Skin skin)
        {
	        // Returns the condition of the first group that lists the skin. The result is null
	        // when no group lists it, and also for initial groups, whose Condition is null.
	        for (int i = 0; i < skins.Length; i++)
	        {
		        if (skins[i].Content.Contains(skin))
		        {
			        return skins[i].Condition;
		        }
	        }
	        return null;
        }
		
        //--------------------------------------------------------------------
        public bool CheckAndDeliver()
        {
	        // Public entry for conditioned groups only; initial groups are reached only through
	        // Init.
	        return CheckAndDeliver(false);
        }
        
        //--------------------------------------------------------------------
        //
        //--------------------------------------------------------------------
        private bool CheckAndDeliver(bool initial)
        {
	        for (int i = 0; i < skins.Length; i++)
	        {
		        // The IsInitial filter keeps initial and conditioned groups apart. Returning on
		        // the first delivery means any later qualifying group waits for the next call.
		        if (skins[i].IsInitial == initial && skins[i].CheckAndDeliver())
		        {
			        return true;
		        }
	        }
	        // False means no group of the requested kind delivered anything on this pass.
	        return false;
        }

        #region Data

        //--------------------------------------------------------------------
        private void OnValidate()
        {
	        foreach (var skinContent in skins)
	        {
		        // Builds an editor caption from the listed skin names joined by spaces, so skins
		        // named A and B give "A B".
		        skinContent.editorCaption = string.Join(" ", skinContent.Content.Select(s => s.name));
	        }
        }
        
        //====================================================================
        [System.Serializable]
        private abstract class Content
        {
	        #region Depends

	        /// <summary>
	        /// Hidden from the inspector and filled only by OnValidate in the controller above.
	        /// </summary>
	        [SerializeField, HideInInspector] public string editorCaption;
	        
	        //====================================================================
	        //
	        //====================================================================
	        protected abstract bool IsDelivered { get; }

	        //--------------------------------------------------------------------
	        protected abstract void Deliver();
	        
	        #endregion
	        
	        #region Conversion

	        //====================================================================
	        //
	        //====================================================================
	        public bool IsInitial => condition == Type.None;

	        //--------------------------------------------------------------------
	        private bool IsSatisfied => IsInitial || Condition.IsSatisfied;
	        
	        //--------------------------------------------------------------------
	        public DeliveryCondition Condition
	        {
		        get
		        {
			        // Returns the serialized condition object that matches the selected type. The
			        // other two objects stay serialized but are not read. None, or any value not
			        // listed, gives null.
			        switch (condition)
			        {
				        case Type.UseKind: return useKind;
				        case Type.ReachRank: return reachRank;
				        case Type.WinCount: return winCount;
				        default: return null;
			        }
		        }
	        }

	        #endregion
	        
	        #region Logic

	        //--------------------------------------------------------------------
	        public bool CheckAndDeliver()
	        {
		        // Initial groups count as satisfied at once; the others ask their condition. A
		        // group already owned in full is skipped, so repeated checks never grant it twice.
		        // Returns true only when Deliver ran.
		        if (IsSatisfied && !IsDelivered)
		        {
			        Deliver();
			        return true;
		        }
		        return false;
	        }
	        
	        #endregion
	        
	        #region Data

	        //====================================================================
	        //
	        //====================================================================
	        private enum Type { None, UseKind, ReachRank, WinCount }
	        /// <summary>
	        /// None marks the group as initial. Any other value selects which of the three fields
	        /// below supplies the condition.
	        /// </summary>
	        [SerializeField] private Type condition = Type.None;

	        [SerializeField, ReadOnly(null, false, "condition", (int) Type.UseKind, true)] private ConditionUseKind useKind;
	        [SerializeField, ReadOnly(null, false, "condition", (int) Type.ReachRank, true)] private ConditionReachRank reachRank;
	        [SerializeField, ReadOnly(null, false, "condition", (int) Type.WinCount, true)] private ConditionWinCount winCount;

	        #endregion
        }

        //====================================================================
        [System.Serializable]
        private class SkinContent : Content
        {
	        #region Fields
	        
	        //====================================================================
	        //
	        //====================================================================
	        [SerializeField, Space] private Skin[] content;

	        #endregion

	        #region Conversion

	        //====================================================================
	        //
	        //====================================================================
	        public ICollection<Skin> Content => content;

	        #endregion
	        
	        #region Override

	        //====================================================================
	        //
	        //====================================================================
	        protected override void Deliver()
	        {
		        // Grants each listed skin to the local user and skips empty slots. IsDelivered
		        // reads the same user's ownership, which is what stops this group from being
		        // delivered again.
		        Users.User local = Users.Instance.Local;
		        for (int i = 0; i < content.Length; i++)
		        {
			        if (content[i])
			        {
				        local.Own(content[i]);
			        }
		        }
	        }

	        //--------------------------------------------------------------------
	        protected override bool IsDelivered
	        {
		        get
		        {
			        Users.User local = Users.Instance.Local;

			        // A group counts as delivered when every non-empty slot is owned. An empty or
			        // all-empty array is delivered from the start, so such a group never grants
			        // anything.
			        for (int i = 0; i < content.Length; i++)
			        {
				        if (content[i] && !local.IsOwned(content[i]))
				        {
					        return false;
				        }
			        }
			        return true;
		        }
	        }
	        
	        #endregion
        }

        //====================================================================
        public abstract class DeliveryCondition
        {
	        //====================================================================
	        //
	        //====================================================================
	        public virtual bool IsActive => ProgressMax > 0;
	        
	        //--------------------------------------------------------------------
	        public bool IsSatisfied => IsActive && Progress >= ProgressMax;

	        #region Data

	        //====================================================================
	        //
	        //====================================================================
	        public abstract int Progress { get; }

	        //--------------------------------------------------------------------
	        public abstract int ProgressMax { get; }
	        
	        //--------------------------------------------------------------------
	        public abstract string Message { get; }

	        #endregion
        }

        //====================================================================
        [System.Serializable]
        private class ConditionUseKind : DeliveryCondition
        {
	        //====================================================================
	        //
	        //====================================================================
	        public override bool IsActive => base.IsActive && kind;
	        
	        //--------------------------------------------------------------------
	        public override int Progress => PlayerStatistics.Instance.GetSkinKindUsed(kind);

	        //--------------------------------------------------------------------
	        public override int ProgressMax => useCount;

	        //--------------------------------------------------------------------
	        public override string Message => string.Format(Localizator.s("content_use_kind"), ProgressMax, Localizator.s("kind_" + kind.name));

	        #region Data

	        //====================================================================
	        //
	        //====================================================================
	        [SerializeField] private Kind kind;
	        /// <summary>
	        /// The inspector limits this to 0 to 1000. At 0, ProgressMax is 0, IsActive is false
	        /// and the condition is never satisfied. With 20 and the kind used 20 times, Progress
	        /// 20 &gt;= 20 satisfies it. Without an assigned kind it stays inactive whatever the
	        /// count.
	        /// </summary>
	        [SerializeField, Range(0, 1000)] private int useCount;

	        #endregion
        }

        //====================================================================
        [System.Serializable]
        private class ConditionReachRank : DeliveryCondition
        {
	        //====================================================================
	        //
	        //====================================================================
	        public override int Progress => Users.Instance.Local.Rank;

	        //--------------------------------------------------------------------
	        public override int ProgressMax => rank;

	        //--------------------------------------------------------------------
	        public override string Message => string.Format(Localizator.s("content_reach_rank"), ProgressMax);

	        #region Data

	        //====================================================================
	        //
	        //====================================================================
	        [SerializeField, Range(0, 100)] private int rank;

	        #endregion
        }

        //====================================================================
        [System.Serializable]
        private class ConditionWinCount : DeliveryCondition
        {
	        //====================================================================
	        //
	        //====================================================================
	        public override int Progress => PlayerStatistics.Instance.Get(PlayerStatistics.ParamType.GameWon);

	        //--------------------------------------------------------------------
	        public override int ProgressMax => winCount;

	        //--------------------------------------------------------------------
	        public override string Message => string.Format(Localizator.s("content_win_count"), ProgressMax);

	        #region Data

	        //====================================================================
	        //
	        //====================================================================
	        [SerializeField, Range(0, 100)] private int winCount;

	        #endregion
        }

        #endregion
    }
}
