/*
 * Gets an IOException's HResult by serializing the exception into a SerializationInfo and reading
 * its HResult entry. IsDiskFull compares that value with three fixed codes.
 */
using System.IO;
using System.Runtime.Serialization;

namespace DownloadCommander {
internal static class IOExceptionExtensions {
    public static int GetHResult(this IOException e) {
        SerializationInfo info = new SerializationInfo(typeof(IOException), new FormatterConverter());
        e.GetObjectData(info, new StreamingContext());
        return info.GetInt32("HResult");
    }

    public static bool IsDiskFull(this IOException e) {
        return e.GetHResult() == unchecked((int)0x80070027) || 
            e.GetHResult() == unchecked((int)0x80070070) ||
            e.GetHResult() == unchecked((int)0x80070019);
    }
}

} // namespace DownloadCommander
