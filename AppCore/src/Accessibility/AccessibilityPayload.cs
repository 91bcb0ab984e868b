/*
 * Holds an accessibility state plus one message per state, so the message read out follows
 * whichever State is current. Messages are registered with AddOrReplaceMessage and looked up by
 * GetMessage.
 */
using System.Collections.Generic;

namespace AppCore.Accessibility
{
    public enum AccessibilityState
    {
        Enabled,
        Disabled,
        Favorite,
        NotFavorite
    }

    public class AccessibilityPayload
    {
        private Dictionary<AccessibilityState, string> _stateMessages = new Dictionary<AccessibilityState, string>();

        public AccessibilityPayload(AccessibilityState state, string baseMessageKey)
        {
            State = state;
            BaseMessageKey = baseMessageKey;
        }

        public AccessibilityState State { get; set; }

        public string BaseMessageKey { get; set; }

        public bool Initialized { get; set; }

        public void AddOrReplaceMessage(AccessibilityState state, string message)
        {
            _stateMessages[state] = message;
        }

        public string GetMessage()
        {
            // Returns an empty string, not null, when no message was added for the current state.
            return _stateMessages.ContainsKey(State) ? _stateMessages[State] : string.Empty;
        }
    }
}
