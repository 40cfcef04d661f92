// Replacement for the maker's network library WindCompany.Network, written from its callers: hosts
// the server over LiteNetLib, polls its events once a frame on the frame loop and raises the
// connect, datagram and disconnect callbacks. Connection ids are its own, counted from 1 and never
// reused.
using System;
using System.Collections.Generic;
using System.Net;
using LiteNetLib;
using UnityEngine;

namespace WindCompany.Network
{
    public delegate void NetworkEventHandler(long id, int receiveLength, Datagram receiveDatagram, Datagram sendDatagram);

    public static class WindNetwork
    {
        private static readonly Dictionary<long, NetPeer> _peers = new Dictionary<long, NetPeer>();
        private static readonly Datagram _receiveDatagram = new Datagram();
        private static long _nextID = 1;
        private static NetManager _manager;

        public static event NetworkEventHandler onConnected;
        public static event NetworkEventHandler onDatagramReceived;
        public static event NetworkEventHandler onDisconnected;

        /// <summary>
        /// The one shared send buffer: the Send methods send its bytes from 0 to index.
        /// </summary>
        public static Datagram SendDatagram { get; } = new Datagram();

        public static void HostServer(string address)
        {
            var listener = new EventBasedNetListener();
            listener.ConnectionRequestEvent += request => request.Accept();
            listener.PeerConnectedEvent += peer =>
            {
                peer.Tag = _nextID;
                _peers.Add(_nextID, peer);
                Raise(onConnected, _nextID++, 0);
            };
            listener.NetworkReceiveEvent += (peer, reader, channel, deliveryMethod) =>
            {
                _receiveDatagram.Load(reader.PeekRemainingBytesSpan());
                Raise(onDatagramReceived, (long)peer.Tag, reader.AvailableBytes);
                reader.Recycle();
            };
            listener.PeerDisconnectedEvent += (peer, info) =>
            {
                if (peer.Tag is long id && _peers.Remove(id))
                {
                    Raise(onDisconnected, id, 0);
                }
            };
            IPEndPoint endPoint = IPEndPoint.Parse(address);
            _manager = new NetManager(listener);
            _manager.Start(endPoint.Address, IPAddress.IPv6Any, endPoint.Port);
            new GameObject("WindNetwork").AddComponent<Poller>().gameObject.hideFlags = HideFlags.HideAndDontSave;
        }

        private static void Raise(NetworkEventHandler handler, long id, int receiveLength)
        {
            try
            {
                handler?.Invoke(id, receiveLength, _receiveDatagram, SendDatagram);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        public static void SendReliable(long id)
        {
            Send(id, DeliveryMethod.ReliableOrdered);
        }

        public static void SendReliableFragmented(long id)
        {
            Send(id, DeliveryMethod.ReliableOrdered);
        }

        // LiteNetLib fragments only reliable messages, so one too long for a packet goes reliably.
        public static void SendUnreliableFragmented(long id)
        {
            if (_peers.TryGetValue(id, out NetPeer peer))
            {
                Send(id, SendDatagram.index <= peer.GetMaxSinglePacketSize(DeliveryMethod.Unreliable) ? DeliveryMethod.Unreliable : DeliveryMethod.ReliableOrdered);
            }
        }

        private static void Send(long id, DeliveryMethod deliveryMethod)
        {
            if (_peers.TryGetValue(id, out NetPeer peer))
            {
                peer.Send(SendDatagram.buffer, 0, SendDatagram.index, deliveryMethod);
            }
        }

        private class Poller : MonoBehaviour
        {
            private void Update()
            {
                _manager.PollEvents();
            }
        }
    }
}
