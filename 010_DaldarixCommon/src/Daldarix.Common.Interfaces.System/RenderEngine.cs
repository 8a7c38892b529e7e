namespace Daldarix.Common.Interfaces.System
{
    /// <summary>
    /// The render engines a render job or the viewport can use. The names are stored in settings files.
    /// </summary>
    public enum RenderEngine
    {
        IrayVrs,
        ProRender,
        Stellar
    }
}
