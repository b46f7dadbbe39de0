using System.Text;

namespace SOLNOTEC.Support {
   public static class SOLNOTECDump {
      public static string Hex(string lead, string data) {
         return Hex(lead, SOLNOTECCopy.StringToBytes(data));
      }

      public static string Hex(string lead, byte[] data) {

         if (lead == null) {
            lead = string.Empty;
         }

         if (data == null || data.Length == 0) {
            return lead;
         }

         const int maxLineLength = 20;

         // line count
         int lines = (data.Length + maxLineLength - 1) / maxLineLength;

         // binary string is 3 characters per byte (2 for the hex text plus one for
         // the separating space) and two characters per line for new lines.
         StringBuilder output = new StringBuilder(lead.Length + data.Length * 3 + lines * 2);

         output.Append(lead);
         for (int i = 0; i < data.Length; i++) {
            if (i > 0) {
               if (i % maxLineLength == 0) {
                  output.Append(Strings.Cr + Strings.Lf);
               } else {
                  output.Append(' ');
               }
            }

            output.Append(data[i].ToString(Strings.x2));
         }

         return output.ToString();
      }
   }
}
