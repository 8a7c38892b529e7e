namespace Daldarix.Common.DataModel.Interfaces
{
    /// <summary>
    /// Changes to the animation's copy of the project document.
    /// </summary>
    public interface IAnimationChanges : IChanges
    {
    }
}
