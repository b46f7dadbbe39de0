/*
 * Handles files under fixed directory constants. It creates the directory tree, writes files
 * through a temporary sibling that is then moved or swapped into place, deletes and tests files,
 * lists them, and uses a file's presence as an on/off flag. All behavior is static; onConsole gets
 * a progress line before each operation. File-system exceptions reach the caller, except a
 * FileNotFoundException from Replace.
 */
using System;
using System.IO;

namespace SOLNOTEC.Support {
   public class SOLNOTECFile {

      public const string getSOLNOTECDirectory = "/user/Data/ThirdParty/SOLNOTEC/";
      public const string getSOLNOTECLogger = "/user/Data/ThirdParty/SOLNOTEC/logs/";
      /// <summary>
      /// List leaves out names with this suffix, so a write in progress is not listed.
      /// </summary>
      public const string tempExtension = ".tmp";

      public static Action<string> onConsole;

      public SOLNOTECFile() {
      }

      /// <summary>
      /// Returns at once if the base directory exists; otherwise it creates the folder built from
      /// the Strings values, then the base directory.
      /// </summary>
      public static void checkDirectory() {
         onConsole?.Invoke(Strings.Instance + Strings.checking + Strings.SOLNOTECFile + Strings.SOLNOTECDirectory + Strings.period);
         DirectoryInfo directory = new DirectoryInfo(getSOLNOTECDirectory);
         if (directory.Exists) {
            return;
         }

         DirectoryInfo folder = new DirectoryInfo(Strings.Server + SOLNOTEC.Strings.Directory);
         if (!folder.Exists) {
            folder.Create();
         }
         if (!directory.Exists) {
            directory.Create();
         }
      }

      public static void EnsureDirectory(string directory) {
         onConsole?.Invoke(Strings.Instance + Strings.checking + directory);
         // The base directory is checked on every call, even when the target directory lies
         // elsewhere.
         checkDirectory();
         if (!Directory.Exists(directory)) {
            Directory.CreateDirectory(directory);
         }
      }

      public static void WriteAtomic(string directory, string fileName, string contents) {
         onConsole?.Invoke(Strings.Instance + Strings.Write + directory + fileName);
         EnsureDirectory(directory);
         string temp = Path.Combine(directory, fileName + tempExtension);
         string target = Path.Combine(directory, fileName);
         // The full contents go to the temporary file first, so the target never holds partly
         // written text.
         File.WriteAllText(temp, contents);
         if (File.Exists(target)) {
            try {
               // Replace swaps the temporary file into the target without a backup; if it throws
               // FileNotFoundException, Move is tried instead.
               File.Replace(temp, target, null);
            } catch (FileNotFoundException) {
               File.Move(temp, target);
            }
         } else {
            File.Move(temp, target);
         }
      }

      public static void Delete(string directory, string fileName) {
         onConsole?.Invoke(Strings.Instance + Strings.delete + Strings.period + directory + fileName);
         var path = Path.Combine(directory, fileName);
         if (File.Exists(path)) {
            File.Delete(path);
         }
      }

      public static bool Exists(string directory, string fileName) {
         onConsole?.Invoke(Strings.Instance + Strings.check + Strings.SOLNOTECFile + directory + fileName);
         return File.Exists(Path.Combine(directory, fileName));
      }

      public static void SetFlag(string directory, string fileName, bool on) {
         onConsole?.Invoke(string.Format(Strings.Instance, directory, fileName, on));
         if (on) {
            // An existing flag file is kept as it is, together with its timestamp text.
            if (Exists(directory, fileName)) {
               return;
            }
            // The flag's content is the current local time, formatted with Strings.Instance.
            WriteAtomic(directory, fileName, string.Format(Strings.Instance, DateTime.Now));
         } else {
            // Clearing a flag that is absent does nothing, because Delete checks first.
            Delete(directory, fileName);
         }
      }

      public static string[] List(string directory, string filter = "*") {
         onConsole?.Invoke(Strings.Instance + Strings.List + directory + filter);
         if (!Directory.Exists(directory)) {
            return new string[0];
         }

         // filter is a search pattern for this directory only, without subfolders; the default "*"
         // matches every file.
         string[] files = Directory.GetFiles(directory, filter);
         int writeIndex = 0;
         // Kept names are packed to the front and the array is then trimmed: 3 files, one of them
         // temporary, give writeIndex 2 and a 2-element result.
         string[] names = new string[files.Length];
         foreach (string path in files) {
            if (!path.EndsWith(tempExtension, StringComparison.OrdinalIgnoreCase)) {
               names[writeIndex++] = Path.GetFileName(path);
            }
         }
         Array.Resize(ref names, writeIndex);
         // Ordinal sorting gives the same order under any culture, with uppercase before
         // lowercase.
         Array.Sort(names, StringComparer.Ordinal);
         return names;
      }

   }
}
