/*
 * Converts between strings and byte arrays by mapping each byte to the character with the same
 * code, one to one. It also expands escapes written as a backslash, an x and two hex digits into
 * single characters. Null input gives an empty result.
 */
using System;
using System.Text;

namespace SOLNOTEC.Support {
   public static class SOLNOTECCopy {
      public static string BytesToString(byte[] data) {
         if (data == null) {
            return string.Empty;
         }

         // Build one byte per character.
         char[] chars = new char[data.Length];
         for (int i = 0; i < data.Length; i++) {
            // Bytes 0 to 255 become U+0000 to U+00FF, so StringToBytes gives back the same bytes.
            chars[i] = (char)data[i];
         }
         return new string(chars);
      }

      public static byte[] StringToBytes(string data) {
         if (data == null) {
            return new byte[0];
         }
         byte[] buffer = new byte[data.Length];
         for (int i = 0; i < data.Length; i++) {
            // The cast keeps only the low 8 bits: U+0041 and U+0141 both become 0x41.
            buffer[i] = (byte)data[i];
         }
         return buffer;
      }

      public static string ToBinaryString(string input) {
         // Convert \xff\xff etc. to their binary equivalents.
         if (string.IsNullOrEmpty(input)) {
            return string.Empty;
         }

         StringBuilder output = new StringBuilder(input.Length);
         for (int i = 0; i < input.Length; i++) {
            // Both hex digits must exist, so a trailing "\x4" is copied literally.
            if (input[i] == '\\' && i + 3 < input.Length && input[i + 1] == 'x') {
               int high = hexValue(input[i + 2]);
               int low = hexValue(input[i + 3]);
               if (high >= 0 && low >= 0) {
                  // For "\x4F": high 4, low 15, (4 << 4) | 15 = 79. Invalid digits such as "\xZZ"
                  // fall through, and the backslash is copied as is.
                  output.Append((char)((high << 4) | low));
                  // Skips the x and both digits; the loop's i++ then moves past the last digit.
                  i += 3;
                  continue;
               }
            }

            output.Append(input[i]);
         }

         return output.ToString();
      }

      /// <summary>
      /// Returns -1 for any character that is not a hex digit, which makes the caller copy the
      /// escape literally.
      /// </summary>
      static int hexValue(char c) {
         if (c >= '0' && c <= '9') {
            return c - '0';
         } else if (c >= 'a' && c <= 'f') {
            return c - 'a' + 10;
         } else if (c >= 'A' && c <= 'F') {
            return c - 'A' + 10;
         }
         return -1;
      }
   }
}
