// Stand-in of the game's server: chat, speech and bug reports. A shout goes to everyone in the world
// on the All channel; a say on the Local channel, which the client shows as a bubble over the
// speaker. NPCs speak (SpeakPacket) when talked to and call out now and then.
using System.Linq;
using VelteTo;
using VelteTo.Network;

namespace GameServer
{
    public partial class Session
    {
        private void HandleChatRequest(string message)
        {
            ChatChannel channel = ChatChannel.Local;
            if (message.StartsWith("/shout "))
            {
                channel = ChatChannel.All;
                message = message.Substring(7);
            }
            else if (message.StartsWith("/say "))
            {
                message = message.Substring(5);
            }

            if (message.Trim().Length == 0) return;
            ToWorld(s => s.SendChat(channel, _entity.Name, message, Account.PlayerId));
        }

        private void HandleBugReport(string message) => Server.Log($"bug report from {_entity.Name}: {message}");

        internal void SendSpeak(ServerEntity speaker, string message) => Send(10, w =>
        {
            w.WriteUInt64(speaker.NetId);
            w.WriteString(message);
        });
    }

    public partial class Server
    {
        private int _calls;

        /// <summary>Now and then an NPC with calls (the merchant) calls one of them out to everyone in the world.</summary>
        private void CallOut(object state)
        {
            foreach (ServerEntity npc in World.Entities.Where(e => e.Calls != null))
            {
                string call = npc.Calls[_calls++ % npc.Calls.Length];
                foreach (Session s in Sessions.Where(s => s.IsInWorld)) s.SendSpeak(npc, call);
            }
        }
    }
}
