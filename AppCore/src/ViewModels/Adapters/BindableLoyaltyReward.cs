/*
 * Read-only adapter that passes LoyaltyReward fields through to bindings and adds an IsSelected
 * flag for the UI. The flag starts out matching whether the reward is already applied. After that
 * it changes independently, because Applied always reads the entity while IsSelected reads only
 * the local field.
 */
using System;
using MvvmCross.ViewModels;
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
    public class BindableLoyaltyReward : MvxNotifyPropertyChanged
    {
        private readonly LoyaltyReward _loyaltyReward;
        private bool _isSelected;
        public BindableLoyaltyReward(LoyaltyReward loyaltyReward)
        {
            _loyaltyReward = loyaltyReward;
            // Example: a reward that arrives with Applied true starts out selected, so the list
            // opens showing it ticked.
            _isSelected = loyaltyReward.Applied;
        }

        public LoyaltyReward Reward
        {
            get { return _loyaltyReward; }
        }
        public long? RewardId
        {
            get { return _loyaltyReward.RewardId; }
        }

        public string Reference
        {
            get { return _loyaltyReward.Reference; }
        }

        public long MembershipId
        {
            get { return _loyaltyReward.MembershipId; }
        }

        public bool Applied
        {
            get { return _loyaltyReward.Applied; }
        }

        public string Type
        {
            get { return _loyaltyReward.Type; }
        }

        public string Label
        {
            get { return _loyaltyReward.Label; }
        }

        public decimal? Value
        {
            get { return _loyaltyReward.Value; }
        }

        public string Description
        {
            get { return _loyaltyReward.Description; }
        }

        public string ImageUrl
        {
            get { return _loyaltyReward.ImageUrl; }
        }

        public string FinePrint
        {
            get { return _loyaltyReward.FinePrint; }
        }

        public float? QuantityAvailable
        {
            get { return _loyaltyReward.QuantityAvailable; }
        }

        /// <summary>
        /// Toggling this never writes back to the reward, so Applied keeps its original value;
        /// callers must compare the two to detect a change.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Raises a change notification on every set, including when the value is
                // unchanged.
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }
    }
}
