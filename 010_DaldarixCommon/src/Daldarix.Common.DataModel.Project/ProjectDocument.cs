using System;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;

namespace Daldarix.Common.DataModel.Project
{
    /// <summary>
    /// The open project: its models, the data store of its package and the changes made to it. The
    /// viewport shows the document itself, so each item is its own counterpart in the animation's
    /// copy of the document.
    /// </summary>
    public class ProjectDocument : IProjectDocument, IDataProvider, IProjectPackageDataStoreProvider, IAnimationChanges, IAnimationDataProvider
    {
        public event EventHandler Initialized;

        public event EventHandler<ReferenceAddedEventArgs> ReferenceAdded;

        public event EventHandler<ReferenceRemovedEventArgs> ReferenceRemoved;

        public event EventHandler<DataModelPropertyChangedEventArgs> PropertyChanged;

        public ModelSetDataModel ModelSet { get; } = new ModelSetDataModel { Name = "Models" };

        public ProjectDataStore ProjectDataStore { get; } = new ProjectDataStore();

        /// <summary>
        /// Places the model in the project; its parts' assets are acquired by those who listen to
        /// <see cref="ReferenceAdded"/>.
        /// </summary>
        public void AddModel(IModelInstanceDataModel model)
        {
            ModelSet.Models.Add(model);
            ReferenceAdded?.Invoke(this, new ReferenceAddedEventArgs(model, true));
        }

        public T GetMappedDataModelAnimationToDocument<T>(T animationDataModel) where T : class, IBaseDataModel
        {
            return animationDataModel;
        }

        public IBaseDataModel GetMappedDataModelDocumentToAnimation(IBaseDataModel documentDataModel)
        {
            return documentDataModel;
        }
    }
}
