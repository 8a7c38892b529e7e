/*
 * Holds a view's current camera, model set and scene in plain fields. Each setter stores the value
 * first and then raises CurrentsChanged with the property's name, so handlers that read the getter
 * already see the new value.
 */
using System.ComponentModel;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Currents
{
    /// <summary>
    /// What a view shows; setting an item raises CurrentsChanged with its name. Changes inside the
    /// current items are announced with RaiseCurrentsChanged.
    /// </summary>
    public class ProjectCurrents : IAnimationCurrents, IWriteableCurrents
    {
        private ICameraDataModel currentCamera;
        private IModelSetDataModel currentModelSet;
        private ISceneDataModel currentScene;

        public event PropertyChangedEventHandler CurrentsChanged;

        public ICameraDataModel CurrentCamera
        {
            get { return currentCamera; }
            // Raises the event even when the same value is set again, because nothing is compared;
            // assigning null raises it too.
            set
            {
                currentCamera = value;
                RaiseCurrentsChanged(nameof(CurrentCamera));
            }
        }

        public IModelSetDataModel CurrentModelSet
        {
            get { return currentModelSet; }
            set
            {
                currentModelSet = value;
                RaiseCurrentsChanged(nameof(CurrentModelSet));
            }
        }

        public ISceneDataModel CurrentScene
        {
            get { return currentScene; }
            set
            {
                currentScene = value;
                RaiseCurrentsChanged(nameof(CurrentScene));
            }
        }

        /// <summary>
        /// Public so that owners can announce edits made inside the current items. With no
        /// subscribers, the null-conditional call does nothing.
        /// </summary>
        public void RaiseCurrentsChanged(string name)
        {
            CurrentsChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
