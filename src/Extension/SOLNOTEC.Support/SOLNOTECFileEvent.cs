/*
 * Describes one file-system change as a plain data object; the old path fields apply to renames.
 */
namespace SOLNOTEC.Support {
   public enum SOLNOTECFileChange {
      Created,
      Changed,
      Deleted,
      Renamed
   }

   public class SOLNOTECFileEvent {

      public SOLNOTECFileEvent() {
      }

      public SOLNOTECFileChange change { get; set; }
      public string fullPath { get; set; }
      public string relativePath { get; set; }
      public string folder { get; set; }
      public string name { get; set; }
      public bool isDirectory { get; set; }
      /// <summary>
      /// ToString reads the old fields only when change is Renamed.
      /// </summary>
      public string oldFullPath { get; set; }
      public string oldRelativePath { get; set; }
      public string oldName { get; set; }

      /// <summary>
      /// Other changes format change and relativePath; a rename puts oldRelativePath before
      /// relativePath.
      /// </summary>
      public override string ToString() {
         if (change != SOLNOTECFileChange.Renamed) {
            return string.Format(Strings.Instance, change, relativePath);
         }

         return string.Format(Strings.Instance, change, oldRelativePath, relativePath);
      }
   }
}
