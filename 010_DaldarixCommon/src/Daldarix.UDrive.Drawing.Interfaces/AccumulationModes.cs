namespace Daldarix.UDrive.Drawing.Interfaces
{
    /// <summary>
    /// Whether an accumulation frame starts a new accumulation buffer or adds to it.
    /// </summary>
    public enum AccumulationModes
    {
        AccumulationNew,
        AccumulationSum
    }
}
