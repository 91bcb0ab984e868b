/*
 * Gives anything that has a count a single read-write Quantity, which IMenuOption inherits.
 */
namespace AppCore.ViewModels.Adapters
{
    public interface IQuantifiable
    {
        int Quantity { get; set; }
    }
}
