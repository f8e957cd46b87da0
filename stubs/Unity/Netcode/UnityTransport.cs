// Stand-in for Unity Transport's UnityTransport (part of the Unity Netcode/Transport packages, which can't run here).
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Unity.Netcode.Transports.UTP
{
    /// <summary>
    /// TCP transport for connection handshakes only. The host listens on ServerListenAddress (or
    /// Address) and Port; a client sends its connection payload as one length-prefixed frame and
    /// gets back [1, client id] or [0, reason]. A closed socket is a disconnect. Socket events are
    /// queued and handled on the main thread when the NetworkManager polls (EngineLoop.BeforeFrame).
    /// </summary>
    public class UnityTransport : MonoBehaviour
    {
        [Serializable]
        public struct ConnectionAddressData
        {
            public string Address;
            public ushort Port;
            public string ServerListenAddress;
        }

        public ConnectionAddressData ConnectionData = new() { Address = "127.0.0.1", Port = 7777 };

        public void SetConnectionData(string ipv4Address, ushort port, string listenAddress = null) =>
            ConnectionData = new ConnectionAddressData { Address = ipv4Address, Port = port, ServerListenAddress = listenAddress };

        private sealed class Link
        {
            public TcpClient Tcp;
            public ulong ClientId;
            public bool Requested;
        }

        private readonly ConcurrentQueue<Action> inbox = new();
        private readonly List<Link> links = new();
        private NetworkManager manager;
        private TcpListener listener;
        private Link server;

        /// <summary>Starts listening; with Port 0 the chosen port is written back to ConnectionData.Port.</summary>
        internal bool StartServer(NetworkManager nm)
        {
            manager = nm;
            try
            {
                listener = new TcpListener(IPAddress.Parse(ConnectionData.ServerListenAddress ?? ConnectionData.Address), ConnectionData.Port);
                listener.Start();
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed to listen on {ConnectionData.Address}:{ConnectionData.Port}: {e.Message}");
                listener = null;
                return false;
            }
            ConnectionData.Port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
            var l = listener;
            Run(() => Accept(l));
            return true;
        }

        /// <summary>
        /// Returns nothing and reports a failed connection later through the main-thread queue,
        /// unlike Unity Transport's StartClient, which returns a bool.
        /// </summary>
        internal void StartClient(NetworkManager nm, byte[] payload)
        {
            manager = nm;
            var link = server = new Link { Tcp = new TcpClient() };
            string address = ConnectionData.Address;
            ushort port = ConnectionData.Port;
            Run(() =>
            {
                try
                {
                    link.Tcp.Connect(address, port);
                    Send(link, payload);
                }
                catch (Exception e)
                {
                    inbox.Enqueue(() => ClientLost(link, $"Failed to connect to {address}:{port}: {e.Message}"));
                    return;
                }
                Read(link);
            });
        }

        /// <summary>Handles queued socket events on the main thread.</summary>
        internal void Poll()
        {
            while (manager != null && inbox.TryDequeue(out var a))
                a();
        }

        internal void Accept(object link, ulong id)
        {
            var l = (Link)link;
            var frame = new byte[9];
            frame[0] = 1;
            BinaryPrimitives.WriteUInt64LittleEndian(frame.AsSpan(1), id);
            Send(l, frame);
        }

        internal void Refuse(object link, string reason)
        {
            var l = (Link)link;
            Send(l, [0, .. Encoding.UTF8.GetBytes(reason ?? string.Empty)]);
            links.Remove(l);
            l.Tcp.Close();
        }

        /// <summary>Closes the listener and every connection.</summary>
        internal void Stop()
        {
            listener?.Stop();
            listener = null;
            foreach (var l in links)
                l.Tcp.Close();
            links.Clear();
            server?.Tcp.Close();
            server = null;
            manager = null;
            inbox.Clear();
        }

        private void Accept(TcpListener l)
        {
            try
            {
                while (true)
                {
                    var link = new Link { Tcp = l.AcceptTcpClient() };
                    Run(() => Read(link));
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        /// <summary>Blocking socket work runs on its own background thread.</summary>
        private static void Run(ThreadStart work) => new Thread(work) { IsBackground = true }.Start();

        private void Read(Link link)
        {
            byte[] frame;
            while ((frame = ReadFrame(link.Tcp)) != null)
            {
                var f = frame;
                inbox.Enqueue(() => Received(link, f));
            }
            inbox.Enqueue(() => Closed(link));
        }

        private void Received(Link link, byte[] frame)
        {
            if (link == server)
            {
                if (frame[0] == 1)
                    manager.TransportApproved(BinaryPrimitives.ReadUInt64LittleEndian(frame.AsSpan(1)));
                else
                    ClientLost(link, Encoding.UTF8.GetString(frame, 1, frame.Length - 1));
            }
            else if (listener != null && !link.Requested)
            {
                link.Requested = true;
                links.Add(link);
                link.ClientId = manager.TransportClientRequested(link, frame);
            }
        }

        private void Closed(Link link)
        {
            if (link == server)
                ClientLost(link, "Disconnected from the host.");
            else if (links.Remove(link))
                manager.TransportClientClosed(link.ClientId);
        }

        private void ClientLost(Link link, string reason)
        {
            if (link == server)
                manager.TransportLost(reason);
        }

        private static void Send(Link link, byte[] data)
        {
            try
            {
                var frame = new byte[4 + data.Length];
                BinaryPrimitives.WriteInt32LittleEndian(frame, data.Length);
                data.CopyTo(frame, 4);
                link.Tcp.GetStream().Write(frame);
            }
            catch (Exception)
            {
                // The peer is gone; the read loop reports the close.
            }
        }

        private static byte[] ReadFrame(TcpClient tcp)
        {
            try
            {
                var stream = tcp.GetStream();
                var header = new byte[4];
                stream.ReadExactly(header);
                var data = new byte[BinaryPrimitives.ReadInt32LittleEndian(header)];
                stream.ReadExactly(data);
                return data;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
