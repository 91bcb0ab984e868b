/*
 * Lists display styles; the last three names are aliases sharing the values of List, Grid and
 * GridTextOnly.
 */
namespace AppCore.Configuration
{
    public enum DisplayStyle
    {
        None,
        List,
        Grid,
        GridTextOnly,
        SingleColumn = List, TwoColumnWithImageGrid = Grid, TwoColumnWithTextGrid = GridTextOnly
    }
}
