/*
 * Sends ASCII text as single UDP datagrams to a broadcast address on a fixed port, through one
 * IPv4 socket that is created in the constructor and released by Dispose. Send reports all its
 * failures, including use after Dispose, through onException instead of throwing to the caller.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SOLNOTEC.Support {
   public class SOLNOTECBroadcast : IDisposable {

      private int broadcastPort;
      /// <summary>
      /// Set to null by Dispose; Send copies it into a local once, so the null check and the send
      /// use the same instance.
      /// </summary>
      private UdpClient broadcastSock;

      public Action<string> onConsole;
      public Action<string, Exception> onException;
      public Action<string> onMessage;

      public SOLNOTECBroadcast(int port) {
         broadcastPort = port;
         broadcastSock = new UdpClient(AddressFamily.InterNetwork);
         // Without EnableBroadcast, sending to a broadcast address fails with a SocketException,
         // which Send would only report.
         broadcastSock.EnableBroadcast = true;
      }

      public void Dispose() {
         onConsole?.Invoke(Strings.Instance + Strings.Dispose + Strings.SOLNOTECBroadcast);

         // The field is cleared before Close so later Send calls see a disposed sender; errors
         // from Close are swallowed, so a second Dispose is harmless.
         UdpClient sock = broadcastSock;
         broadcastSock = null;
         try {
            sock?.Close();
         } catch {
         }
      }

      public void Send(string message) {
         Send(message, IPAddress.Broadcast);
      }

      public void Send(string message, IPAddress broadcastAddress) {
         try {
            UdpClient sock = broadcastSock;
            if (sock == null) {
               throw new ObjectDisposedException(Strings.Instance + Strings.Server + SOLNOTEC.Strings.Broadcast);
            }

            if (broadcastAddress == null) {
               throw new ArgumentNullException(Strings.Instance + Strings.broadcast + IPAddress.Broadcast);
            }

            onConsole?.Invoke(string.Format(Strings.Instance, broadcastAddress, broadcastPort, message));

            // A null message sends an empty datagram, and characters outside ASCII are encoded as
            // '?'.
            byte[] sendBuffer = Encoding.ASCII.GetBytes(message ?? string.Empty);
            var endpoint = new IPEndPoint(broadcastAddress, broadcastPort);
            sock.Send(sendBuffer, sendBuffer.Length, endpoint);

            onConsole?.Invoke(string.Format(Strings.Instance, broadcastAddress, broadcastPort));
         } catch (Exception ex) {
            // The ObjectDisposedException and ArgumentNullException thrown above also land here,
            // so Send never throws.
            onException?.Invoke(Strings.Instance + Strings.Send + SOLNOTEC.Strings.exception + Strings.dot, ex);
         }
      }
   }
}
