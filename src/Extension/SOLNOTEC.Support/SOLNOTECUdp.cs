/*
 * Wraps one IPv4 UdpClient for sending datagrams. The constructor sets address reuse and
 * broadcast, then optionally binds the local port and connects a default remote. Send logs the
 * datagram through onConsole and sends it to the given endpoint; any failure goes to onException
 * instead of being thrown. broadcastTargets is static and builds the list of broadcast endpoints
 * on its own. Dispose clears the socket field, so a later Send reports ObjectDisposedException
 * through onException.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SOLNOTEC.Support {
   public class SOLNOTECUdp : IDisposable {

      UdpClient udpSock;

      public Action<string> onConsole;
      public Action<string, Exception> onException;

      // bind: take 'port' as the local port; connect: send to address:port by default;
      // broadcast: may send to broadcast addresses; reuseAddress: share the local port.
      public SOLNOTECUdp(string address, int port, bool bind, bool connect, bool broadcast, bool reuseAddress) {
         udpSock = new UdpClient(AddressFamily.InterNetwork);
         // ReuseAddress has to be set before the Bind below, because the option only affects
         // binding.
         udpSock.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, reuseAddress);
         udpSock.EnableBroadcast = broadcast;
         if (bind) {
            // IPAddress.Any listens on every local interface at 'port'.
            udpSock.Client.Bind(new IPEndPoint(IPAddress.Any, port));
         }
         if (connect) {
            udpSock.Connect(address, port);
         }
      }

      public void Send(byte[] data, IPEndPoint endpoint) {
         try {
            // The local copy keeps a concurrent Dispose, which nulls the field, from causing a
            // NullReferenceException between the check and the send.
            UdpClient sock = udpSock;
            if (sock == null) {
               throw new ObjectDisposedException(Strings.Instance + Strings.SOLNOTECUdp);
            }
            // With onConsole null, the null-conditional call skips evaluating its argument, so the
            // dump string is never built.
            onConsole?.Invoke(Strings.Instance + Strings.SOLNOTECUdp + Strings.Send + endpoint + Strings.SpaceSymbol + SOLNOTECDump.Hex(string.Empty, data));
            sock.Send(data, data.Length, endpoint);
         } catch (Exception ex) {
            // With onException null, the failure is dropped silently.
            onException?.Invoke(Strings.Instance + Strings.SOLNOTECUdp + Strings.Send + endpoint + Strings.SpaceSymbol + Strings.exception, ex);
         }
      }

      // the limited broadcast, and the directed broadcast of each IPv4 interface that is up
      public static List<IPEndPoint> broadcastTargets(int port, Action<string> onConsole, Action<string, Exception> onException) {
         // The limited broadcast goes in first, so the list is never empty, even when interface
         // enumeration fails.
         var targets = new List<IPEndPoint> { new IPEndPoint(IPAddress.Broadcast, port) };
         try {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces()) {
               if (adapter.OperationalStatus != OperationalStatus.Up) {
                  continue;
               }
               foreach (UnicastIPAddressInformation unicast in adapter.GetIPProperties().UnicastAddresses) {
                  if (unicast.Address.AddressFamily != AddressFamily.InterNetwork) {
                     continue;
                  }
                  byte[] address = unicast.Address.GetAddressBytes();
                  byte[] mask = unicast.IPv4Mask.GetAddressBytes();
                  for (int i = 0; i < address.Length; i++) {
                     address[i] |= (byte)~mask[i];
                  }
                  var target = new IPEndPoint(new IPAddress(address), port);
                  onConsole?.Invoke(Strings.Instance + Strings.SOLNOTECUdp + adapter.Name + Strings.SpaceSymbol + target);
                  targets.Add(target);
               }
            }
         } catch (Exception ex) {
            // Targets collected before the failure are still returned.
            onException?.Invoke(Strings.Instance + Strings.SOLNOTECUdp + Strings.interfaces + Strings.exception, ex);
         }
         return targets;
      }

      public void Dispose() {
         onConsole?.Invoke(Strings.Instance + Strings.Dispose + Strings.SOLNOTECUdp);
         UdpClient sock = udpSock;
         // The field is cleared before Close, so Send sees null rather than a closing socket.
         udpSock = null;
         sock?.Close();
      }
   }
}
