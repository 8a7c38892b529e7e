using System.Runtime.Serialization;

namespace Daldarix.Exchange.Common.Types
{
    /// <summary>
    /// Something an importer skipped or changed while reading a file; the import itself went on.
    /// </summary>
    [DataContract]
    public class ImportWarning
    {
        public ImportWarning(string message)
        {
            Message = message;
        }

        /// <summary>
        /// What was skipped or changed, and where.
        /// </summary>
        [DataMember]
        public string Message { get; private set; }

        public override string ToString()
        {
            return Message;
        }
    }
}
