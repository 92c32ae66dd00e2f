/*
 * Tracks joined clients in a shared set and, for each post, sends one inform to every member with
 * an empty avatar, the message and the server's local time.
 */
using System;
using System.Collections.Generic;
using Spike.Network;

namespace RtChat
{
    public class MyShoutHub : MyShoutProtocolHubBase
    {
        private readonly HashSet<IClient> Members = new();
        public override void OnJoinMyShout(IClient client)
        {
            // The same client joining twice is stored once.
            lock (Members)
                Members.Add(client);
        }
        public override void OnSendMyShoutMessage(IClient client, SendMyShoutMessageRequest packet)
        {
            var inform = new MyShoutMessagesInform(new byte[0], packet.Message, DateTime.Now);
            lock (Members)
                foreach (var member in Members)
                    member.SendMyShoutMessagesInform(inform);
        }
    }
}
