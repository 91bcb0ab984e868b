/*
 * Forwards Android adapter data-set notifications to assignable callbacks.
 */
using System;
using Android.Database;

namespace AppCoreUI.Droid.Adapters
{
    /// <summary>
    /// Exposes internal DataSetObserver methods to external code
    /// </summary>
    public class OloDataSetObserver : DataSetObserver
    {
        public Action OnDataSetChanged { get; set; }
        public Action OnDataSetInvalidated { get; set; }

        public override void OnChanged()
        {
            // The base behavior runs first; each callback is optional and skipped when unassigned,
            // as is the one in OnInvalidated.
            base.OnChanged();
            OnDataSetChanged?.Invoke();
        }

        public override void OnInvalidated()
        {
            base.OnInvalidated();
            OnDataSetInvalidated?.Invoke();
        }
    }
}
