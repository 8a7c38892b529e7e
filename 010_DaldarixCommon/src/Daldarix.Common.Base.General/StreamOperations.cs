using System.IO;

namespace Daldarix.Common.Base.General
{
    /// <summary>
    /// Helpers for streams.
    /// </summary>
    public static class StreamOperations
    {
        /// <summary>
        /// Writes the rest of the stream to a file, replacing any file of that name.
        /// </summary>
        public static void WriteStreamToFile(Stream stream, string path)
        {
            using (FileStream file = File.Create(path))
            {
                stream.CopyTo(file);
            }
        }
    }
}
