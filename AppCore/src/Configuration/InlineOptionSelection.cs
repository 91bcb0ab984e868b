/*
 * Three positions; the Button names alias First, Second and Third.
 */
namespace AppCore.Configuration
{
    public enum InlineOptionSelection
    {
        First, Second, Third,
        FirstButton = First, SecondButton = Second, ThirdButton = Third
    }
}
