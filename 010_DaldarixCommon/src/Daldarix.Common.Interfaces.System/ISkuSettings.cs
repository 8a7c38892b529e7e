namespace Daldarix.Common.Interfaces.System
{
    /// <summary>
    /// The strings and addresses of a product SKU.
    /// </summary>
    public interface ISkuSettings
    {
    }
}
