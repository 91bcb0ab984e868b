namespace AppCoreUI.Droid
{
    //The drawables array from TextView.GetCompoundDrawables();
    public enum CompoundDrawableIndex
    {
        /// <summary>
        /// Order matches the array from GetCompoundDrawables, so a value can index it directly.
        /// </summary>
        Left, Top, Right, Bottom
    }
}
