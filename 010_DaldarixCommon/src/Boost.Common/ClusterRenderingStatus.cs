namespace Boost.Common
{
    /// <summary>
    /// What a cluster session reports to the Boost service; sent as its integer value.
    /// </summary>
    public enum ClusterRenderingStatus
    {
        Idle,
        Rendering
    }
}
