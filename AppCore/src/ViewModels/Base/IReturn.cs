namespace AppCore.ViewModels.Base
{
    /// <summary>
    /// Marks a sub view model that hands a TResult back to the screen that showed it (see
    /// ViewModelBase.ShowSubViewModel and ReturnResult).
    /// </summary>
    public interface IReturn<TResult>
    {
    }
}
