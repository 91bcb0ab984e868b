/*
 * Lists capitalization modes: none, per word, per sentence, or every character.
 */
namespace AppCore.Adapters
{
    public enum AutocapitalizationType
    {
        None,
        Words,
        Sentences,
        AllCharacters
    }
}
