// Plain stand-in for the vision host's image classes: an 8-bit grey image with its pixel root and
// a 24-bit colour image, each holding its own copy of the pixels, serializable, with its size and
// ToBitmap to draw it. The host program itself is not rebuilt.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Cognex.VisionPro
{
    public enum CogImagePixelFormatConstants { Unknown, Grey, PlanarRGB8 }

    public enum CogImageCopyModeConstants { CopyPixels }

    public interface ICogImage
    {
        int Width { get; }
        int Height { get; }
        /// <summary>A new 24-bit bitmap of the image, owned by the caller.</summary>
        Bitmap ToBitmap();
    }

    /// <summary>Pixel memory of a grey image: Initialize copies the pixels it is given.</summary>
    [Serializable]
    public class CogImage8Root
    {
        internal int width, height;
        internal byte[] pixels = new byte[0];

        /// <summary>Copies width bytes of each of the height rows, stride bytes apart, from
        /// pixelMemory; the disposer, if any, is disposed once the pixels are copied.</summary>
        public void Initialize(int width, int height, IntPtr pixelMemory, int stride, IDisposable disposer)
        {
            if (width < 0 || height < 0 || stride < width) throw new ArgumentException("bad image size or stride");
            var copy = new byte[width * height];
            for (int y = 0; y < height; y++)
                Marshal.Copy(pixelMemory + y * stride, copy, y * width, width);
            this.width = width;
            this.height = height;
            pixels = copy;
            disposer?.Dispose();
        }
    }

    [Serializable]
    public class CogImage8Grey : ICogImage
    {
        private CogImage8Root root = new CogImage8Root();

        public int Width { get { return root.width; } }
        public int Height { get { return root.height; } }

        /// <summary>Row-major grey levels, Width bytes per row.</summary>
        public byte[] GetPixels() { return (byte[])root.pixels.Clone(); }

        public void SetRoot(CogImage8Root newRoot)
        {
            root = newRoot ?? throw new ArgumentNullException(nameof(newRoot));
        }

        /// <summary>A new image with its own copy of the pixels.</summary>
        public CogImage8Grey Copy()
        {
            var r = new CogImage8Root { width = root.width, height = root.height, pixels = (byte[])root.pixels.Clone() };
            var copy = new CogImage8Grey();
            copy.SetRoot(r);
            return copy;
        }

        public Bitmap ToBitmap()
        {
            int w = Width, h = Height;
            var bgr = new byte[w * h * 3];
            for (int i = 0; i < w * h; i++)
                bgr[3 * i] = bgr[3 * i + 1] = bgr[3 * i + 2] = root.pixels[i];
            return CogImage24PlanarColor.MakeBitmap(w, h, bgr);
        }
    }

    /// <summary>Colour image; the pixels are kept as blue, green, red bytes per pixel.</summary>
    [Serializable]
    public class CogImage24PlanarColor : ICogImage
    {
        private readonly int width, height;
        private readonly byte[] bgr;

        /// <summary>Copies the pixels of a bitmap (read as 24-bit RGB).</summary>
        public CogImage24PlanarColor(Bitmap bitmap)
        {
            if (bitmap == null) throw new ArgumentNullException(nameof(bitmap));
            width = bitmap.Width;
            height = bitmap.Height;
            bgr = new byte[width * height * 3];
            // libgdiplus keeps a 24-bit bitmap over the caller's memory as 4 bytes a pixel over the
            // caller's rows: locked as 32-bit, each row starts with the caller's Width * 3 bytes.
            // Only the pixels that cover those bytes are locked: Width of them would read past the
            // caller's buffer on the last row.
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, (width * 3 + 3) / 4, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < height; y++)
                    Marshal.Copy(data.Scan0 + y * data.Stride, bgr, y * width * 3, width * 3);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        private CogImage24PlanarColor(int width, int height, byte[] bgr)
        {
            this.width = width; this.height = height; this.bgr = bgr;
        }

        public int Width { get { return width; } }
        public int Height { get { return height; } }

        /// <summary>Row-major blue, green, red bytes, Width * 3 bytes per row.</summary>
        public byte[] GetPixels() { return (byte[])bgr.Clone(); }

        public CogImage24PlanarColor Copy(CogImageCopyModeConstants mode)
        {
            return new CogImage24PlanarColor(width, height, (byte[])bgr.Clone());
        }

        public Bitmap ToBitmap() { return MakeBitmap(width, height, bgr); }

        internal static Bitmap MakeBitmap(int w, int h, byte[] bgr)
        {
            var bitmap = new Bitmap(Math.Max(w, 1), Math.Max(h, 1), PixelFormat.Format24bppRgb);
            if (w == 0 || h == 0) return bitmap;
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            try
            {
                for (int y = 0; y < h; y++)
                    Marshal.Copy(bgr, y * w * 3, data.Scan0 + y * data.Stride, w * 3);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            return bitmap;
        }
    }
}
