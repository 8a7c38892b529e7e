namespace Daldarix.Exchange._3DExperience
{
    /// <summary>
    /// The contract of the platform connector plug-in.
    /// </summary>
    public interface IPowerByConnectorPlugin
    {
    }
}
