/*
 * Builds output file names and converts render-target pixel buffers into byte arrays for saving.
 * The name helper scans the folder for files with the same prefix and picks one past the highest
 * number it finds. Both converters copy Width*Height four-channel pixels and swap the channels at
 * offsets 0 and 2. The second converter also mirrors the rows vertically and forces the fourth
 * channel to 255.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Daldarix.Common.Base.General;
using SharpDX;
using Daldarix.Common.Base.Types;

namespace Daldarix.Raytrace.Drawing.Viewer.Render
{
    public static class ImageOutputHelper
    {
        public static string GetNextAvailableOutputFilename(string imageFolder, string imageFilenamePrefix,
            string extension, bool overwriteExistingFile = false)
        {
            var files = LongDirectory.GetFiles(imageFolder, imageFilenamePrefix + "*.*");
            if (files.Length == 0 || overwriteExistingFile)
            {
                return Path.Combine(imageFolder, imageFilenamePrefix + extension);
            }

            // Starts at 1, so a folder holding only an unnumbered prefix file yields number 2.
            var index = 1;
            foreach (var s in files)
            {
                if (s == null)
                {
                    continue;
                }

                var name = Path.GetFileNameWithoutExtension(s);
                // Skips names too short to hold the character after the prefix plus at least one
                // more character.
                if (imageFilenamePrefix.Length + 1 >= name.Length)
                {
                    continue;
                }

                // Skips the prefix and one separator character. With prefix "shot" and file "shot
                // 7_a", this gives "7_a", which is cut at '_' to "7".
                var temp = name.Substring(imageFilenamePrefix.Length + 1);
                var uIndex = temp.IndexOf('_');
                if (uIndex != -1)
                {
                    temp = temp.Substring(0, uIndex);
                }

                int filenumber;
                if (int.TryParse(temp, out filenumber))
                {
                    // Keeps the highest number parsed. With files numbered 3 and 7, index ends at
                    // 7 and the result is "shot 8" plus the extension.
                    index = Math.Max(index, filenumber);
                }
            }
            return Path.Combine(imageFolder, imageFilenamePrefix + " " + (index + 1) + extension);
        }

        public static unsafe byte[] ConvertIntPtrToBytesAndFlipRB(Daldarix.Common.Interfaces.Raytrace.IRenderTargetData target)
        {
            // The buffer is read under a lock on target, so reading is serialized against other
            // code that locks the same object.
            lock (target)
            {
                var quadCount = target.Width * target.Height;
                var outImage = new Byte[quadCount * 4];

                var intPtrToData = target.GetData();
                if (target.IsHdr)
                {
                    //if it's HDR we have to convert the floats to byte using Colors.FloatToByte
                    var floatPtr = (float*)intPtrToData.ToPointer();

                    for (var i = 0; i < quadCount; i++)
                    {
                        var w = i * 4;
                        var a = Colors.FloatToByte(floatPtr[w]);
                        var r = Colors.FloatToByte(floatPtr[w + 1]);
                        var g = Colors.FloatToByte(floatPtr[w + 2]);
                        var b = Colors.FloatToByte(floatPtr[w + 3]);
                        // Output offsets 0 and 2 take source offsets 2 and 0, while offsets 1 and
                        // 3 keep their positions.
                        outImage[w] = g;
                        outImage[w + 1] = r;
                        outImage[w + 2] = a;
                        outImage[w + 3] = b;
                    }
                }
                else
                {
                    var pointer = (byte*)intPtrToData.ToPointer();

                    for (var i = 0; i < quadCount; i++)
                    {
                        var w = i * 4;
                        var a = pointer[w];
                        var r = pointer[w + 1];
                        var g = pointer[w + 2];
                        var b = pointer[w + 3];
                        outImage[w] = g;
                        outImage[w + 1] = r;
                        outImage[w + 2] = a;
                        outImage[w + 3] = b;
                    }
                }
                return outImage;
            }
        }

        public static byte[] ConvertIntPtrToBytesAndFlipVerticallyAndSwapRBAndMakeOpaque(Daldarix.Common.Interfaces.Raytrace.IRenderTargetData target)
        {
            var toRet = new byte[target.Width * target.Height * 4];
            lock (target)
            {
                // The raw copy assumes four bytes per pixel, so this path does not convert float
                // data the way the HDR branch above does.
                Marshal.Copy(target.GetData(), toRet, 0, target.Width * target.Height * 4);
            }

            // For a height of 5, y runs from 0 to 2, and row 2 is paired with itself.
            for (var y = 0; y < ((target.Height + 1) / 2); y++)
            {
                var first = y * target.Width * 4;
                // Mirror row of first; rows y and Height-1-y are exchanged in one pass, so the
                // loop only walks the top half plus any middle row.
                var last = (target.Height - 1 - y) * target.Width * 4;
                for (var x = 0; x < (target.Width * 4); x += 4)
                {
                    var tempB = toRet[first + x];
                    var tempG = toRet[first + x + 1];
                    var tempR = toRet[first + x + 2];
                    var tempB2 = toRet[last + x];
                    var tempG2 = toRet[last + x + 1];
                    var tempR2 = toRet[last + x + 2];

                    // Every source byte is read before any write, so a middle row that is its own
                    // mirror still just exchanges offsets 0 and 2.
                    toRet[first + x] = tempR2;
                    toRet[first + x + 1] = tempG2;
                    toRet[first + x + 2] = tempB2;
                    toRet[first + x + 3] = 255;

                    toRet[last + x] = tempR;
                    toRet[last + x + 1] = tempG;
                    toRet[last + x + 2] = tempB;
                    toRet[last + x + 3] = 255;
                }
            }
            return toRet;
        }
    }
}
