using System;
using System.Windows;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Material;

namespace Daldarix.UDrive.ProjectDrawing.Interfaces
{
    /// <summary>
    /// What the UI sets on a viewport's draw controller: the target area, drop-target highlight
    /// and raster accumulation.
    /// </summary>
    public interface IProjectViewDrawingControllerSettings
    {
        Rect ViewportTarget { get; set; }

        bool EnableDrawing { set; }

        IBaseDataModel DropTargetHighlight { set; }

        UserMaterial DropTargetHighlightMaterial { set; }

        TextureSet DropTargetHighlightMaterialTextures { set; }

        Guid DropTargetHighlightMaterialNodeGuid { set; }

        int CurrentAccumulationFrame { get; set; }

        bool NextRasterFrameUseAccumulation { get; set; }

        void DoManualNextRasterAccum();
    }
}
