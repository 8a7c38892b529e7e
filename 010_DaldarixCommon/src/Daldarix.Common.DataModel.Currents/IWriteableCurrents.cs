/*
 * Adds setters for the current camera, model set and scene to the change event of
 * IProjectCurrents.
 */
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Currents
{
    /// <summary>
    /// Currents that can be changed.
    /// </summary>
    public interface IWriteableCurrents : IProjectCurrents
    {
        ICameraDataModel CurrentCamera { get; set; }

        IModelSetDataModel CurrentModelSet { get; set; }

        ISceneDataModel CurrentScene { get; set; }
    }
}
