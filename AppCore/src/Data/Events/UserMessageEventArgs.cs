/*
 * Event arguments carrying the integer id of a user message.
 */
using System;

namespace AppCore.Data.Events
{
    public class UserMessageEventArgs : EventArgs
    {
        public int Id { get; private set; }

        public UserMessageEventArgs(int id)
        {
            Id = id;
        }
    }
}
