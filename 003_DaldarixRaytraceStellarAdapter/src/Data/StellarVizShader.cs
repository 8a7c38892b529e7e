/*
 * Holds one named shader function's data plus links from parameter names to other shaders, forming
 * a graph that callers walk with GetConnectedShader. Update swaps in new function data and raises
 * DataChanged, so owners such as a shader collection can react without polling.
 */
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Interfaces.Raytrace.Data;
using System;
using System.Collections.Generic;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    public class StellarVizShader
    {
        public event EventHandler DataChanged;
        
        public string Name { get; }
        public Function FunctionData { get; private set; }

        private Dictionary<string, StellarVizShader> _connections = new Dictionary<string, StellarVizShader>();

        public StellarVizShader(string functionName, Function function)
        {
            Name = functionName;
            FunctionData = function;
        }

        /// <summary>
        /// Keyed by the linked parameter, so connecting a second shader to the same parameter
        /// replaces the first.
        /// </summary>
        public void AddShaderConnection(StellarVizShader subShader, string parameterLinked, string resultParameter)
        {
            _connections[parameterLinked] = subShader;
        }

        public void RemoveShaderConnection(string parameterLinked)
        {
            _connections.Remove(parameterLinked);
        }

        /// <summary>
        /// Returns null when nothing is linked to the parameter, so callers must check before
        /// reading FunctionData.
        /// </summary>
        public StellarVizShader GetConnectedShader(string parameterName)
        {
            if (_connections.ContainsKey(parameterName))
                return _connections[parameterName];

            return null;
        }
        public void Update(Function function)
        {
            FunctionData = function;
            DataChanged?.Invoke(this, EventArgs.Empty);
        }

        public override string ToString()
        {
            return $"{base.ToString()}, Name: {Name}";
        }
    }
}
