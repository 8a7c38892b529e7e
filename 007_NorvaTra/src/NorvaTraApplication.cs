/*
 * Plugs this product into the MainApplication startup by giving it a fixed application identifier
 * and a bootstrap context that the context manager promotes as ISWVizBootstrapContext.
 */
using System;
using Daldarix.Rendering.ApplicationLayer;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.ObjectPanarchy.Panarchy;

namespace NorvaTra
{
   
    class NorvaTraApplication : MainApplication
    {
        protected override Guid ApplicationGuid { get { return _applicationGuid; } }
        private readonly Guid _applicationGuid = new Guid("B6263CA6-A89D-4BB1-AFA4-6F679DB87E3B");

        protected override IBootstrapBaseContext CreateBootstrapContext(IContextManager contextManager)
        {
            return contextManager.PromoteDefault<ISWVizBootstrapContext>();
        }
    }
}
