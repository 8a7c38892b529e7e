/*
 * Lets callers add MaterialX nodes to anything that collects them, without knowing the concrete
 * container type.
 */
using LANLETRA.ProRender.MaterialX.Nodes;

namespace LANLETRA.ProRender.MaterialX
{
    internal interface IMaterialXNodesContainer
    {
        void AddNode(MaterialXNode node);
    }
}
