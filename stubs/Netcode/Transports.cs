// Plain stand-in for Unity Transport and the Facepunch Steam transport: they only say where a host listens and
// where a client connects; the connection itself is the Netcode stand-in's loopback TCP.
using System;
using System.Net;
using System.Net.Sockets;
using Steamworks;
using Unity.Netcode;

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : NetworkTransport
    {
        [Serializable]
        public struct ConnectionAddressData
        {
            public string Address;
            public ushort Port;
        }

        public ConnectionAddressData ConnectionData = new ConnectionAddressData { Address = "127.0.0.1", Port = 7777 };

        public void SetConnectionData(string ipv4Address, ushort port)
        {
            ConnectionData.Address = ipv4Address;
            ConnectionData.Port = port;
        }

        internal override IPEndPoint ServerEndPoint() => new IPEndPoint(IPAddress.Parse(ConnectionData.Address), ConnectionData.Port);

        internal override TcpListener Listen()
        {
            var listener = new TcpListener(ServerEndPoint());
            listener.Start();
            return listener;
        }
    }
}

namespace Netcode.Transports.Facepunch
{
    /// <summary>A host publishes its port under its Steam id; a client looks up targetSteamId's port.</summary>
    public class FacepunchTransport : NetworkTransport
    {
        public ulong targetSteamId;

        internal override IPEndPoint ServerEndPoint() => new IPEndPoint(IPAddress.Loopback, SteamClient.PublishedPort(targetSteamId));

        internal override TcpListener Listen()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            SteamClient.PublishPort(((IPEndPoint)listener.LocalEndpoint).Port);
            return listener;
        }

        internal override void Stop() => SteamClient.PublishPort(0);
    }
}
