using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;

namespace Daldarix.Common.PlugIns.Remote
{
    /// <summary>
    /// The bindings that the plug-in host and its clients share: named pipes without transport security,
    /// streamed (the form that also works across processes under Mono).
    /// </summary>
    public static class RemotePluginConsts
    {
        /// <summary>
        /// The admin service's binding.
        /// </summary>
        public static readonly Binding BINDING_ADMIN = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
        {
            TransferMode = TransferMode.Streamed
        };

        /// <summary>
        /// The importer services' binding: no size limits for large scenes and deep trees, and timeouts long
        /// enough for imports that take minutes.
        /// </summary>
        public static readonly Binding BINDING_IMPORTER = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
        {
            TransferMode = TransferMode.Streamed,
            MaxReceivedMessageSize = int.MaxValue,
            MaxBufferSize = int.MaxValue,
            ReaderQuotas = XmlDictionaryReaderQuotas.Max,
            SendTimeout = TimeSpan.FromHours(1),
            ReceiveTimeout = TimeSpan.FromHours(1)
        };
    }
}
