using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace Daldarix.Common.Interfaces.Raytrace
{
    /// <summary>
    /// Splits an image into tiles that a renderer renders one at a time (through the camera window).
    /// </summary>
    public interface ITileSplitter
    {
        /// <summary>
        /// Tiles covering every pixel of <paramref name="resolution"/> once, none larger than
        /// <paramref name="maxTileSize"/>, in render order.
        /// </summary>
        IList<Tile> Split(Int2 resolution, Int2 maxTileSize);
    }

    /// <summary>
    /// The tile splitting of the renderers. The image is cut into rows and columns of near-equal
    /// size whose edges lie on multiples of the alignment (but the image's own last edge); tiles
    /// are ordered row by row, left to right, from the bottom row or, when topDown, from the top one.
    /// </summary>
    public abstract class ATileSplitter : ITileSplitter
    {
        private readonly int _alignment;
        private readonly bool _squareTiles;
        private readonly bool _topDown;

        /// <param name="alignment">The pixel multiple on which tile edges lie (at least 1).</param>
        /// <param name="squareTiles">Whether both tile sides are limited by the smaller side of the maximum size.</param>
        /// <param name="topDown">Whether the first row of tiles is the top one.</param>
        protected ATileSplitter(int alignment, bool squareTiles, bool topDown)
        {
            _alignment = Math.Max(1, alignment);
            _squareTiles = squareTiles;
            _topDown = topDown;
        }

        public IList<Tile> Split(Int2 resolution, Int2 maxTileSize)
        {
            if (resolution.X <= 0 || resolution.Y <= 0)
            {
                return new List<Tile>();
            }

            var maxWidth = maxTileSize.X;
            var maxHeight = maxTileSize.Y;
            if (_squareTiles)
            {
                maxWidth = maxHeight = Math.Min(maxWidth, maxHeight);
            }

            var columns = Edges(resolution.X, maxWidth);
            var rows = Edges(resolution.Y, maxHeight);
            var tiles = new List<Tile>((columns.Count - 1) * (rows.Count - 1));
            for (var r = 0; r < rows.Count - 1; r++)
            {
                var row = _topDown ? rows.Count - 2 - r : r;
                for (var c = 0; c < columns.Count - 1; c++)
                {
                    tiles.Add(new Tile
                    {
                        BL = new Int2(columns[c], rows[row]),
                        TR = new Int2(columns[c + 1] - 1, rows[row + 1] - 1)
                    });
                }
            }

            return tiles;
        }

        /// <summary>
        /// The tile edges along one side: 0, aligned inner edges, the side's length.
        /// </summary>
        private List<int> Edges(int length, int maxTile)
        {
            // The largest aligned tile that fits; a maximum below the alignment still gets one aligned step.
            var step = Math.Max(_alignment, maxTile / _alignment * _alignment);
            var count = (length + step - 1) / step;
            var edges = new List<int>(count + 1) { 0 };
            var units = (length + _alignment - 1) / _alignment;
            for (var i = 1; i < count; i++)
            {
                // Near-equal tiles: the i-th edge at the aligned share of the length.
                edges.Add((int)((long)units * i / count) * _alignment);
            }

            edges.Add(length);
            return edges;
        }
    }
}
