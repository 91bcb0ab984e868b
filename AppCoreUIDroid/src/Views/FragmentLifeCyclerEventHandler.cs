/*
 * Event handler signature for fragment lifecycle events carrying FragmentEventArgs.
 */
namespace AppCoreUI.Droid.Views
{
    public delegate void FragmentLifeCyclerEventHandler(object sender, OloFragmentLifecycleCallbacks.FragmentEventArgs e);
}
