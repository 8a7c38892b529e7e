/*
 * Creates and updates a native texture from float (HDR) or byte pixel buffers, or wraps an
 * existing native texture. Pixel data is copied into a temporary unmanaged block, passed to the
 * handle's constructor or Modify, and freed at once. The constructors keep their source arrays so
 * Flip can rebuild the pixels later. Normal and displacement companions derive from the handle:
 * the normal one from a generated normal texture, the displace one sharing the handle itself.
 */
using System;

using Daldarix.Raytrace.Stellar.Adapter.Utilities;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    public class StellarVizTexture : StellarVizItem<StellarTexture>
    {
        public StellarVizDisplaceTexture DisplaceTexture { get; set; }
        public StellarVizNormalTexture NormalTexture { get; set; }
        public bool IsHDR { get; }
        public string TextureName { get; }
        /// <summary>
        /// Width over height as double: 1920x1080 gives about 1.78.
        /// </summary>
        public double AspectRatio => (double)_width / _height;

        private readonly int _width;
        private readonly int _height;
        /// <summary>
        /// A buffer-built texture keeps exactly one of these; the wrapping constructor leaves both
        /// null.
        /// </summary>
        private readonly float[] _bufferFloat;
        private readonly byte[] _bufferByte;

        public StellarVizTexture(string name, string textureName, int width, int height, float[] data)
            : base(name)
        {
            _width = width;
            _height = height;
            _bufferFloat = data;
            _bufferByte = null;
            TextureName = textureName;
            IsHDR = true;
            
            MarshalBuffer(data);
        }

        public StellarVizTexture(string name, string textureName, int width, int height, bool flipX, bool flipY, float[] data)
            : base(name)
        {
            _width = width;
            _height = height;
            // The unflipped data is stored, so a later Flip starts from the source rather than
            // from what was uploaded.
            _bufferFloat = data;
            _bufferByte = null;
            TextureName = textureName;
            IsHDR = true;
            
            float[] buffer = data;
            // flipX maps to the utility's vertical flip and flipY to the horizontal one; with both
            // set, the second acts on the first's output.
            if (flipX)
            {
                buffer = StellarTextureUtils.FlipVertical(width, height, data);
            }

            if (flipY)
            {
                buffer = StellarTextureUtils.FlipHorizontal(width, height, buffer);
            }

            MarshalBuffer(buffer);
        }

        public StellarVizTexture(string name, string textureName, int width, int height, byte[] data, bool isHdr)
            : base(name)
        {
            _width = width;
            _height = height;
            _bufferFloat = null;
            _bufferByte = data;
            TextureName = textureName;
            IsHDR = isHdr;
            
            MarshalBuffer(data);
        }

        public StellarVizTexture(string name, string textureName, int width, int height, StellarTexture texture)
            : base(name)
        {
            _width = width;
            _height = height;
            TextureName = textureName;
            // Wraps a ready handle; no pixel buffer is kept and IsHDR stays false.
            Handle = texture;
        }

        protected override void Dispose(bool disposing)
        {
            if (Disposed)
                return;

            if (disposing)
            {
                // Companion textures are disposed before this texture's handle.
                NormalTexture?.Dispose();
                DisplaceTexture?.Dispose();
                Handle.Dispose();
            }

            Disposed = true;
        }

        public void ConvertToSphere()
        {
            Handle.ConvertToSphere();
        }

        public void ConvertToFloat()
        {
            Handle.ConvertToFloat();
        }

        public void UpdateDisplaceTexture()
        {
            // The displace texture reuses this texture's handle rather than copying pixels.
            DisplaceTexture = new StellarVizDisplaceTexture(this);
        }

        public void UpdateNormalTexture()
        {
            // The previous normal texture is disposed before a new one is generated from the
            // current handle.
            NormalTexture?.Dispose();
            NormalTexture = new StellarVizNormalTexture(this);
        }

        public void Flip(bool flipX, bool flipY)
        {
            // Flips start from the stored source buffer, not the last result, so calls do not
            // accumulate: two Flip(true, false) calls both upload the once-flipped image.
            if (_bufferFloat != null)
            {
                var buffer = _bufferFloat;
                if (flipX)
                {
                    buffer = StellarTextureUtils.FlipVertical(_width, _height, _bufferFloat);
                }

                if (flipY)
                {
                    buffer = StellarTextureUtils.FlipHorizontal(_width, _height, buffer);
                }

                // Modifies the existing handle in place instead of creating a new one.
                MarshalBuffer(buffer, false);
            }
            else
            {
                FlipSRGBA8(flipX, flipY);
            }
        }

        private void FlipSRGBA8(bool flipX, bool flipY)
        {
            var buffer = _bufferByte;
            if (flipX)
            {
                buffer = StellarTextureUtils.FlipVertical(_width, _height, _bufferByte);
            }

            if (flipY)
            {
                buffer = StellarTextureUtils.FlipHorizontal(_width, _height, buffer);
            }

            MarshalBuffer(buffer, false);
        }

        public unsafe void MarshalBuffer(float[] buffer, bool create = true)
        {
            // Four bytes per float, so a 32-float buffer needs 128 bytes.
            IntPtr unmanagedBuffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(buffer.Length * 4);
            System.Runtime.InteropServices.Marshal.Copy(buffer, 0, unmanagedBuffer, buffer.Length);
            if (create)
                Handle = new StellarTexture(_width, _height, (float*)unmanagedBuffer);
            else
                Handle.Modify(_width, _height, (float*)unmanagedBuffer);
            // The unmanaged block lives only for the native call and is freed right after it
            // returns.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(unmanagedBuffer);
        }

        private unsafe void MarshalBuffer(byte[] buffer, bool create = true)
        {
            // One byte per element; IsHDR is passed along so the handle reads the bytes
            // accordingly.
            IntPtr unmanagedBuffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(buffer.Length);
            System.Runtime.InteropServices.Marshal.Copy(buffer, 0, unmanagedBuffer, buffer.Length);
            if (create)
                Handle = new StellarTexture(_width, _height, (sbyte*)unmanagedBuffer, IsHDR);
            else
                Handle.Modify(_width, _height, (sbyte*)unmanagedBuffer, IsHDR);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(unmanagedBuffer);
        }
    }

    public class StellarVizDisplaceTexture : StellarVizItem<StellarTexture>
    {
        /// <summary>
        /// Named after the source with a suffix, and shares the source's handle.
        /// </summary>
        public StellarVizDisplaceTexture(StellarVizTexture originalTexture) : base(originalTexture.Name + "_displace_texture")
        {
            Handle = originalTexture.Handle;
        }
    }

    public class StellarVizNormalTexture : StellarVizItem<StellarTexture>
    {
        public StellarVizNormalTexture(StellarVizTexture originalTexture) : base(originalTexture.Name + "_normal_texture")
        {
            // Gets its own handle from GenerateNormal on the source handle.
            Handle = originalTexture.Handle.GenerateNormal();
        }
    }
}
