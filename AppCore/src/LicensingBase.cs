using System.Text;

namespace AppCore
{
    /// <summary>
    /// Base of the preprocessed Razor template Licensing: Execute writes the page, and
    /// GenerateString returns what it wrote.
    /// </summary>
    public abstract class LicensingBase
    {
        private StringBuilder _generatingText;

        public abstract void Execute();

        public void WriteLiteral(string textToAppend) => _generatingText.Append(textToAppend);

        public string GenerateString()
        {
            _generatingText = new StringBuilder();
            Execute();
            return _generatingText.ToString();
        }
    }
}
