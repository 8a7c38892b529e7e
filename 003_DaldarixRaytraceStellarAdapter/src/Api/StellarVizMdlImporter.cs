/*
 * Adapts IMdlImporter to a StellarVizScene: ImportMdlModuleInfo forwards the module name and AxF
 * flag to the scene's ImportMdlModule and returns its module info. Dispose does nothing, because
 * the scene is only referenced here.
 */
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Raytrace.Stellar.Adapter.Data;

namespace Daldarix.Raytrace.Stellar.Adapter.Api
{
    internal class StellarVizMdlImporter : IMdlImporter
    {
        private readonly StellarVizScene _stellarVizScene;

        internal StellarVizMdlImporter(StellarVizScene scene)
        {
            _stellarVizScene = scene;
        }

        public void ImportMdlModule(string moduleName, bool isAxf)
        {
            throw new System.NotImplementedException();
        }

        public IMdlModuleInfo ImportMdlModuleInfo(string moduleName, bool isAxf)
        {
            return _stellarVizScene.ImportMdlModule(moduleName, isAxf);
        }

        public void Dispose()
        {
        }
    }
}
