using System;
using Daldarix.Common.Interfaces.Raytrace;

namespace Daldarix.Raytrace.Drawing.Viewer.Interfaces
{
    /// <summary>
    /// Transactions on the renderer that concern the viewport only.
    /// </summary>
    public interface IViewportTransactor
    {
        event EventHandler TransactionComplete;

        ITransactionApi PushNonBroadcastTransaction();
    }
}
