/*
 * Maps a quantity that moves in fixed steps onto a zero-based index, where index k stands for an
 * underlying quantity of (k + 1) times the interval. Changes to the wrapped object's Quantity are
 * relayed as changes to this index.
 */
using System;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;

namespace AppCore.ViewModels.Adapters
{
    public class RangedQuantifiable<T> : MvxNotifyPropertyChanged where T : IMvxNotifyPropertyChanged, IQuantifiable
    {
        public T Quantifiable { get; private set; }

        public int MinValue { get { return LowerBound; } }

        public int MaxValue { get; private set; }

        public int Quantity
        {
            // With interval 2, an underlying 6 reads as (6 - 1) / 2 = 2; an underlying 0 with
            // interval 1 reads as -1.
            get { return (Quantifiable.Quantity - 1) / _interval; }

            set
            {
                Quantifiable.Quantity = (value + 1) * _interval;
                _ = RaisePropertyChanged(() => Quantity);
            }
        }

        private readonly int _interval;

        private const int LowerBound = 0;

        public RangedQuantifiable(T quantifiable, int maxValue, int interval = 1)
        {
            if (quantifiable == null)
                throw new ArgumentNullException(nameof(quantifiable));

            // A weak subscription, so the wrapped object's event does not keep this adapter alive.
            _ = quantifiable.WeakSubscribe(() => quantifiable.Quantity, OnUnderlyingQuantityChanged);

            if (interval <= 0)
                interval = 1;

            // A maxValue of 1 or less becomes interval + 1, giving MaxValue 1, so indices 0 and 1
            // stand for the interval and twice the interval.
            if (maxValue <= 1)
                maxValue = interval + 1;

            Quantifiable = quantifiable;
            _interval = interval;
            // For maxValue 10 and interval 2, MaxValue is 9 / 2 = 4, and index 4 writes an
            // underlying 10.
            MaxValue = (maxValue - 1) / interval;
        }

        private void OnUnderlyingQuantityChanged(object sender, EventArgs e)
        {
            _ = RaisePropertyChanged(() => Quantity);
        }
    }
}
