using System;
using System.Numerics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Common
{
    static class VizExtensions
    {
        /// <summary>
        /// Get the resolution for this camera
        /// </summary>
        public static Int2 GetResolution(this Camera @this)
            => new Int2(@this.ResolutionX, @this.ResolutionY);

        /// <summary>
        /// Falls back to 16:9 when the camera aspect is zero, negative, or not set.
        /// </summary>
        public static float GetAspectRatio(this Camera @this)
            => @this.Aspect > 0.0001f ? (float) @this.Aspect : 16f / 9f;

        /// <summary>
        /// Get the camera tile, clipped to the camera resolution
        /// </summary>
        public static Tile GetTile(this Camera @this)
        {
            // Clamps the camera window into the image: at least 0 and at most resolution-1 on each
            // axis.
            var tileBottomLeft = new Int2(Math.Max(@this.WindowXL, 0), Math.Max(@this.WindowYL, 0));
            var tileTopRight = new Int2(Math.Min(@this.WindowXH, @this.ResolutionX - 1),
                Math.Min(@this.WindowYH, @this.ResolutionY - 1));
            return new Tile {BL = tileBottomLeft, TR = tileTopRight};
        }

        /// <summary>
        /// Sensor size in mm based on a 24 mm height, scaled by the fraction of the resolution the
        /// tile covers.
        /// </summary>
        public static Vector2 CalculateSensorSize(Tile tile, Int2 resolution, float aspectRatio)
        {
            var size = new Vector2(tile.Width, tile.Height) / resolution.ToVector2();
            
            // leave height as is
            float sensorHeight = 24 * size.Y;

            // this is weird:
            // if I don't multiply by size.X the GPU renders a full picture in left direction...
            // in height it seems to work without multiplication with size.Y (which we WOULD do)
            float sensorWidth = 24 * aspectRatio * size.X;
            return new Vector2(sensorWidth, sensorHeight);
        }

        /// <summary>
        /// Calculates the lens shift when rendering tiles
        /// </summary>
        /// <param name="tile">Valid screen tile</param>
        /// <param name="resolution">The resolution of the view/image</param>
        public static Vector2 CalculateLensShift(this Tile tile, Int2 resolution)
        {
            // Result: the offset of the tile center from the image center, divided by the tile
            // size. For example, a 960-wide image with a 480-wide tile at x 480 gives
            // (480+240-480)/480 = 0.5.
            var tileSize = new Vector2((float) tile.Width, (float) tile.Height);
            var tileShift = tile.BL.ToVector2();
            var center = resolution.ToVector2() / 2;

            // normalized [-1, 1]
            // FR: the sensor size is 24mm rather than 36mm for the lens shift calculation, these are 2/3 and they should be the same, to cancel each other
            // X seems to be twice the range it should be, so it's calculated differently than the sensor size
            return (tileShift + tileSize / 2 - center) / tileSize;
        }
    }
}
