/*
 * Event payload carrying a sender name, the message text and a ChatChannel value.
 */
namespace VelteTo.Events
{
    public class ChatMessageEvent : IGameEvent
    {
        public string SenderUsername { get; set; }
        public string Message { get; set; }
        public ChatChannel Channel { get; set; }
    }
}
