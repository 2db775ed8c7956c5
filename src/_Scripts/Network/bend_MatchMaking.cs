/*
 * Declares serializable data holders for matchmaking exchanges and contains no logic of its own:
 * AnsverItem describes one listed game server with its address, player and connection counts,
 * mode, language, connection state and GUID; ConnectToGameServer carries a request to join a
 * chosen server; ConnectToGameServerAnswer returns the ip and port to connect to.
 */
using System;
using UnityEngine;

public class bend_MatchMaking : MonoBehaviour
{
    public bend_MatchMaking()
    {
    }

    [Serializable]
    public class AnsverItem
    {
        public string ip;
        public int port;

        public int playersMaxCount;

        public int playerCount;

        public int connectsCount;

        public string playModeGroup;

        public string playModeDesc;

        public string lang;

        public int connState;

        public bool isCanConnect;

        public string serverGUID;

        public AnsverItem()
        {
        }
    }

    [Serializable]
    public class ConnectToGameServer
    {
        public string userNetGuid;

        public string token;

        public string serverGUID;

        public string selectModeGroup;

        public int online_protocol_version;

        public string lang;

        public ConnectToGameServer()
        {
        }
    }

    [Serializable]
    public class ConnectToGameServerAnswer
    {
        public string ip;

        public int port;

        public ConnectToGameServerAnswer()
        {
        }
    }
}
