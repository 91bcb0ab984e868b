using System.Collections.Generic;
using System.Windows.Input;
using Android.Content;
using Android.Gms.Maps;
using Android.Util;
using AppCore.ViewModels.Adapters;

namespace AppCoreUI.Droid.Controls
{
    /// <summary>
    /// Map of restaurants: Restaurants are its markers, and Command runs with the restaurant whose
    /// marker is tapped. Both are set through bindings.
    /// </summary>
    public class OloMap : MapView
    {
        public OloMap(Context context) : base(context)
        {
        }

        public OloMap(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public IEnumerable<BindableRestaurant> Restaurants { get; set; }

        public ICommand Command { get; set; }
    }
}
