using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using AppCore.Converters;
using AppCore.ViewModels.User;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.User
{
    /// <summary>
    /// Status of one delivery, with its call-to-action and call-store commands.
    /// </summary>
    public class DispatchStatusView : FragmentBase
    {
        protected override int LayoutId => Resource.Layout.User_DispatchStatus;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Each step shows a title and a subtitle above the layout's views. Their converters
            // read the view model and the step from the parameter, so the bindings are made here;
            // DispatchStatusUpdated is raised after every status read.
            var set = CreateBindingSet();
            foreach (var step in new[] { DispatchProgressStep.Prepare, DispatchProgressStep.Pickup, DispatchProgressStep.Delivery })
            {
                var parameter = Tuple.Create(ViewModel, step);
                var title = new TextView(Context);
                var subtitle = new TextView(Context);
                ((ViewGroup) view).AddView(title, (int) step * 2);
                ((ViewGroup) view).AddView(subtitle, (int) step * 2 + 1);
                set.Bind(title).For(t => t.Text).To(vm => ((DispatchStatusViewModel) vm).DispatchStatusUpdated).WithConversion("DispatchStateTitle", parameter);
                set.Bind(subtitle).For(t => t.Text).To(vm => ((DispatchStatusViewModel) vm).DispatchStatusUpdated).WithConversion("DispatchStateSubtitle", parameter);
            }
            set.Apply();
        }

        private DispatchStatusViewModel ViewModel => (DispatchStatusViewModel) base.ViewModel;
    }
}
