/*
 * Builds multi-line "used by" text with one name per line, and writes "Unknown" for an empty list.
 */
namespace SELLELIN.AppliancePluginLibrary.Utilities {
  using System.Collections.Generic;
  using System.Text;

  public static class Util {
    public static string CreateUsedByText(List<string> usedByList) {
      var result = new StringBuilder();

      if (usedByList.Count == 0) {
        result.AppendLine("Unknown");
      } else {
        var max = 9;
        int i = 0;
        while (i < usedByList.Count && i < max) {
          result.AppendLine(usedByList[i++]);
        }

        // From the tenth name on: exactly ten names print all ten, while twelve print the first
        // ten followed by "- and others...".
        if (usedByList.Count >= 10) {
          result.AppendLine(usedByList[i++]);
          if (usedByList.Count > 10) {
            result.AppendLine("- and others...");
          }
        }
      }

      return result.ToString();
    }
  }
}
