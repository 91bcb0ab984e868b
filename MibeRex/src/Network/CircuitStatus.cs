/*
 * An immutable result of a circuit check, created only through Open, which carries a message for
 * the user, or Closed, which carries none. The REST client throws when IsOpen is true.
 */
namespace MibeRex.Network
{
    public class CircuitStatus
    {
        private bool _open;
        private string _userMessage;

        private CircuitStatus(bool open, string userMessage = null)
        {
            _open = open;
            _userMessage = userMessage;
        }

        public static CircuitStatus Open(string userMessage)
        {
            return new CircuitStatus(true, userMessage);
        }

        public static CircuitStatus Closed()
        {
            return new CircuitStatus(false, null);
        }

        public bool IsOpen => _open;
        public string UserMessage => _userMessage;
    }
}
