/*
 * Static helpers that turn a URL into its file name, and byte counts or fractions into display
 * text with 1024-based units.
 */
using System.IO;

namespace DownloadCommander
{
  public static class DCUtils
  {
    public const long KiloByte = 1024;
    public const long MegaByte = 1024 * KiloByte;
    public const long GigaByte = 1024 * MegaByte;
    public const long TeraByte = 1024 * GigaByte;

    public static string FilenameFromUrl(string url) 
    {
      // LocalPath leaves out any query string, so the name is the last segment of the path.
      return Path.GetFileName(new System.Uri(url).LocalPath);
    }

    public static string FormatFileSize(long size)
    {
      // Units are checked from largest to smallest and the first match wins: 1536 fails the TB, GB
      // and MB checks and gives "1.5 KB".
      if (size >= TeraByte)
      {
        return (size / (float)TeraByte).ToString("F1") + " TB";
      }

      if (size >= GigaByte)
      {
        return (size / (float)GigaByte).ToString("F1") + " GB";
      }

      if (size >= MegaByte)
      {
        return (size / (float)MegaByte).ToString("F1") + " MB";
      }

      if (size >= KiloByte)
      {
        return (size / (float)KiloByte).ToString("F1") + " KB";
      }

      return size.ToString() + " Bytes"; 
    }

    public static string FormatPercent(float progress)
    {
      // The input is a fraction with at most one decimal kept: 0.4567 becomes 45.67 and is shown
      // as "45.7%".
      return (progress * 100).ToString("##0.#") + "%";
    }
  }
}
