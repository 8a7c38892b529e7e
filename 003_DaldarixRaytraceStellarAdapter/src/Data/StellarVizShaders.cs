/*
 * Keeps shaders by name and relays each member's DataChanged through one InvokeShaderDataChanged
 * event, with the changed shader as sender, so listeners subscribe once.
 */
using System;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    public class StellarVizShaders : VizCollection<StellarVizShader>
    {
        public event EventHandler InvokeShaderDataChanged;

        private static readonly ILog log = LogManager.GetLogger("Stellar");

        public void AddShader(StellarVizShader shader)
        {
            // Unnamed shaders are skipped silently: they are neither stored nor subscribed.
            if (shader.Name == null)
                return;

            Add(shader.Name, shader, log);
            shader.DataChanged += ShaderDataChanged;
        }

        public new void Remove(String shaderName)
        {
            // Get runs before the base removal, while the entry still exists, so the handler can
            // be unhooked first.
            Get(shaderName).DataChanged -= ShaderDataChanged;
            base.Remove(shaderName);
        }

        private void ShaderDataChanged(object sender, EventArgs e)
        {
            InvokeShaderDataChanged?.Invoke(sender, e);
        }
    }
}
