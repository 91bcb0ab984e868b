/*
 * Declares an empty class with no members and no base type.
 */
using MvvmCross.Converters;
     
namespace AppCore
{
    public class OptionCostVisibilityValueConverter
    {
    }
}
