/*
 * Shared text constants that are concatenated into log messages, error messages and path pieces.
 * Component and verb names end in a space, so they join directly, e.g. Instance + SOLNOTECUdp +
 * Send + endpoint + SpaceSymbol + exception gives "{0}SOLNOTECUdp Send <endpoint> exception ".
 * Instance leads each message built in SOLNOTECUdp and PCQueue.
 */
namespace SOLNOTEC {
   public static class Strings {
      public const string Instance = "{0}";

      /// <summary>
      /// dot and period hold the same text.
      /// </summary>
      public const string dot = ".";
      public const string period = ".";
      public const string HyphenSymbol = "-";
      public const string ColonSymbol = ":";
      public const string SpaceSymbol = " ";
      public const string Cr = "\r";
      public const string Lf = "\n";
      /// <summary>
      /// x2 is the .NET format specifier for two lowercase hex digits.
      /// </summary>
      public const string x2 = "x2";

      /// <summary>
      /// The path pieces end in a slash, so Server + Directory + WOLServer gives
      /// /user/Data/ThirdParty/WakeOnLan/.
      /// </summary>
      public const string Server = "/user/Data/";
      public const string Directory = "ThirdParty/";
      public const string WOLServer = "WakeOnLan/";
      public const string Icon = "Icons/";
      public const string WOLIcon = "WakeOnLan";
      public const string WOLLicense = "WakeOnLan";
      public const string SOLNOTECLicenses = "SOLNOTECLicenses";
      public const string runtimeConfig = "runtimeConfig";

      public const string Broadcast = "Broadcast ";
      public const string CPLLCUDP = "CPLLCUDP ";
      public const string Dispose = "Dispose ";
      public const string List = "List ";
      public const string Loop = "Loop ";
      public const string Receive = "Receive ";
      public const string Send = "Send ";
      public const string Start = "Start ";
      public const string Stop = "Stop ";
      public const string Write = "Write ";
      public const string SOLNOTECBroadcast = "SOLNOTECBroadcast ";
      /// <summary>
      /// SOLNOTECBroadcastListener and SOLNOTECDirectory have no trailing space, unlike the other
      /// names here.
      /// </summary>
      public const string SOLNOTECBroadcastListener = "SOLNOTECBroadcastListener";
      public const string SOLNOTECDirectory = "SOLNOTEC directory";
      public const string SOLNOTECFile = "SOLNOTECFile ";
      public const string SOLNOTECUdp = "SOLNOTECUdp ";
      public const string PCQueue = "PCQueue ";

      public const string apply = "apply ";
      public const string broadcast = "broadcast ";
      public const string check = "check ";
      public const string checking = "checking ";
      public const string delete = "delete";
      public const string dispatch = "dispatch ";
      public const string exception = "exception ";
      public const string expected = "expected a MAC address for ";
      public const string extension = "extension ";
      public const string interfaces = "interfaces ";
      /// <summary>
      /// Pieces that start with a space, such as invalid_mac, regular, required, unable_to_resolve
      /// and will_exit, follow a name directly.
      /// </summary>
      public const string invalid_mac = " has no valid MAC address";
      public const string onAnalog = "onAnalog";
      public const string onEnd = "onEnd ";
      public const string onInitialize = "onInitialize ";
      public const string onUpdate = "onUpdate ";
      public const string port = "port ";
      public const string rebinding = "rebinding";
      public const string regular = " regular";
      public const string required = " required ";
      public const string resolve = "resolve ";
      public const string unable_to_resolve = " unable to resolve ";
      public const string will_exit = " will exit";
   }
}
