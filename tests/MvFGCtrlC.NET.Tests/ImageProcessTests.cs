/*
 * Tests the image-processing wrapper on frames taken from the first camera whose pixel type fits:
 * saving to BMP, PNG and TIFF, converting, JPEG encoding and decoding, HB decoding, line
 * splitting, and display and drawing. Frame.Grab opens cards and cameras in enumeration order,
 * grabs a frame, copies it into managed memory and pins it, so the native calls can read it until
 * Dispose unpins it and closes the chain. Most calls are made twice: first without an output
 * buffer to learn the size needed, then with a pinned buffer of that size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using MvFGCtrlC.NET;
using Xunit;
using static MvFGCtrlC.NET.CErrorCode;

public class ImageProcessTests
{
    const uint Mono8 = 0x01080001, RGB8 = 0x02180014, BGR8 = 0x02180015, HBMono8 = 0x81080001;
    static void Ok(int r) => Assert.Equal(0, r);

    // A frame of the first camera that fits; open until Dispose
    sealed class Frame : IDisposable
    {
        public CInterface Card; public CDevice Cam; public CStream Stream;
        public MV_FG_INPUT_IMAGE_INFO Info; public byte[] Data; public uint W, H; public ulong Id;
        List<GCHandle> _pins = new List<GCHandle>();

        /// <summary>
        /// Returns on the first match and leaves the card, camera and stream open; cameras that do
        /// not fit are closed, and a card with no match is closed before the next card is tried.
        /// </summary>
        public static Frame Grab(Func<uint, bool> fits)
        {
            var sys = new CSystem(); bool changed = false; uint cards = 0;
            Ok(sys.UpdateInterfaceList(31, ref changed));
            Ok(sys.GetNumInterfaces(ref cards));
            for (uint i = 0; i < cards; i++)
            {
                Ok(sys.OpenInterface(i, out CInterface card)); uint cams = 0;
                Ok(card.UpdateDeviceList(ref changed));
                Ok(card.GetNumDevices(ref cams));
                for (uint j = 0; j < cams; j++)
                {
                    var buf = new MV_FG_BUFFER_INFO();
                    Ok(card.OpenDevice(j, out CDevice cam));
                    Ok(cam.OpenStream(0, out CStream stream));
                    Ok(stream.StartAcquisition());
                    // Frame 0 of every camera has 3n = 0, so the second frame is kept, whose
                    // pixels depend on its ID.
                    Ok(stream.GetFrameBuffer(ref buf, 1000)); Ok(stream.ReleaseFrameBuffer(buf)); // frame 1: its pattern shows the ID
                    Ok(stream.GetFrameBuffer(ref buf, 1000));
                    var f = new Frame { Card = card, Cam = cam, Stream = stream, W = buf.nWidth, H = buf.nHeight, Id = buf.nFrameID, Data = new byte[buf.nFilledSize] };
                    Marshal.Copy(buf.pBuffer, f.Data, 0, f.Data.Length);
                    Ok(stream.ReleaseFrameBuffer(buf));
                    Ok(stream.StopAcquisition());
                    // The frame is grabbed before the type is checked, because the pixel type is
                    // only known from a delivered buffer.
                    if (!fits(buf.enPixelType)) { stream.CloseStream(); cam.CloseDevice(); continue; }
                    f.Info = new MV_FG_INPUT_IMAGE_INFO { nWidth = f.W, nHeight = f.H, enPixelType = buf.enPixelType, pImageBuf = f.Pin(f.Data), nImageBufLen = buf.nFilledSize };
                    return f;
                }
                card.CloseInterface();
            }
            throw new Exception("no such camera");
        }

        /// <summary>
        /// The handle is kept in _pins, so the array cannot move or be freed while native code
        /// holds the address.
        /// </summary>
        public IntPtr Pin(byte[] a) { _pins.Add(GCHandle.Alloc(a, GCHandleType.Pinned)); return _pins.Last().AddrOfPinnedObject(); }

        public void Dispose() { _pins.ForEach(p => p.Free()); Stream.CloseStream(); Cam.CloseDevice(); Card.CloseInterface(); }
    }

    [Fact] // F10
    public void SavesAFrameAsBmpPngAndTiff()
    {
        using (var f = Frame.Grab(t => t == Mono8))
        {
            var ip = new CImageProcess(f.Stream);
            // BMP rows are padded to a multiple of 4 bytes: a width of 64 stays 64, and a width of
            // 30 becomes 32.
            uint stride = (f.W + 3) & ~3u;
            var bmp = new MV_FG_SAVE_BITMAP_INFO { stInputImageInfo = f.Info };
            // The first call has no output buffer, so it fails and fills in the size needed.
            Assert.Equal(MV_FG_ERR_BUFFER_TOO_SMALL, ip.SaveBitmap(ref bmp));
            // The 1078-byte prefix is the 14-byte BMP file header, the 40-byte info header and a
            // 256-entry palette of 4 bytes each.
            Assert.Equal(1078 + stride * f.H, bmp.nBmpBufLen);
            var file = new byte[bmp.nBmpBufLen];
            bmp.pBmpBuf = f.Pin(file); bmp.nBmpBufSize = (uint)file.Length;
            Ok(ip.SaveBitmap(ref bmp));
            // Checks the "BM" signature, the width at offset 18, the height at offset 22 and 8
            // bits per pixel at offset 28.
            Assert.Equal(new[] { 0x4D42, (int)f.W, (int)f.H, 8 }, new int[] { BitConverter.ToInt16(file, 0), BitConverter.ToInt32(file, 18), BitConverter.ToInt32(file, 22), file[28] });
            // rows bottom-up
            Assert.Equal(f.Data.Take((int)f.W), file.Skip((int)(1078 + stride * (f.H - 1))).Take((int)f.W));

            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var png = new MV_FG_SAVE_PNG_TO_FILE_INFO { stInputImageInfo = f.Info, pcImagePath = Path.Combine(dir, "f.png") };
            var tif = new MV_FG_SAVE_TIFF_TO_FILE_INFO { stInputImageInfo = f.Info, pcImagePath = Path.Combine(dir, "f.tif") };
            Ok(ip.SavePngToFile(ref png));
            Ok(ip.SaveTiffToFile(ref tif));
            Assert.Equal(new byte[] { 0x89, 80, 78, 71 }, File.ReadAllBytes(png.pcImagePath).Take(4)); // \x89PNG
            Assert.Equal(new byte[] { 73, 73, 42, 0 }, File.ReadAllBytes(tif.pcImagePath).Take(4));    // II*\0
            Directory.Delete(dir, true);
        }
    }

    [Fact] // F11
    public void ConvertsDecodesAndReconstructsAFrame()
    {
        // The first fitting camera in enumeration order is CXP0-CAM1 at 64x48, so n is 3072.
        using (var f = Frame.Grab(t => t >= 0x01080008 && t <= 0x0108000B)) // 8-bit Bayer
        {
            var ip = new CImageProcess(f.Cam);
            uint n = f.W * f.H;
            Func<uint, byte[]> convert = to =>
            {
                var cv = new MV_FG_CONVERT_PIXEL_INFO { stInputImageInfo = f.Info };
                cv.stOutputImageInfo.enPixelType = to;
                Assert.Equal(MV_FG_ERR_BUFFER_TOO_SMALL, ip.ConvertPixelType(ref cv));
                var o = new byte[cv.stOutputImageInfo.nImageBufLen];
                cv.stOutputImageInfo.pImageBuf = f.Pin(o); cv.stOutputImageInfo.nImageBufSize = (uint)o.Length;
                Ok(ip.ConvertPixelType(ref cv));
                return o;
            };
            byte[] rgb = convert(RGB8), bgr = convert(BGR8), mono = convert(Mono8);
            Assert.Equal(new[] { 3 * n, n }, new[] { (uint)rgb.Length, (uint)mono.Length });
            // The red channel sits first in each RGB8 pixel and last in each BGR8 pixel, so the
            // two must match.
            Assert.Equal(rgb.Where((b, i) => i % 3 == 0), bgr.Where((b, i) => i % 3 == 2)); // red

            // JPEG there and back
            var jpg = new MV_FG_SAVE_JPEG_INFO { stInputImageInfo = f.Info, pJpgBuf = f.Pin(new byte[4 * n]), nJpgBufSize = 4 * n, nJpgQuality = 100 };
            Ok(ip.SaveJpeg(ref jpg));
            var dec = new MV_FG_DECODE_JPEG_PARAM { pSrcBuf = jpg.pJpgBuf, nSrcLen = jpg.nJpgBufLen, enDstPixelType = Mono8 };
            Assert.Equal(MV_FG_ERR_BUFFER_TOO_SMALL, ip.DecodeJpeg(ref dec));
            Assert.Equal(new[] { f.W, f.H, n }, new[] { dec.nWidth, dec.nHeight, dec.nDstBufLen });
            var grey = new byte[n];
            dec.pDstBuf = f.Pin(grey); dec.nDstBufSize = n;
            Ok(ip.DecodeJpeg(ref dec));
            // JPEG is lossy, so the decoded grey is only required to be within 3 levels of the
            // converted mono frame on average.
            Assert.InRange(Enumerable.Range(0, (int)n).Average(i => Math.Abs(grey[i] - mono[i])), 0, 3);

            // A raw frame is no HB data
            var hb = new MV_FG_HB_DECODE_PARAM { pSrcBuf = f.Info.pImageBuf, nSrcLen = n, pDstBuf = f.Pin(new byte[n]), nDstBufSize = n };
            // A raw Bayer frame is not in the HB format, so decoding it fails with
            // MV_FG_ERR_IMG_FORMAT.
            Assert.Equal(MV_FG_ERR_IMG_FORMAT, ip.HB_Decode(ref hb));

            // Split lines in two
            var rec = new MV_FG_RECONSTRUCT_INFO(0) { stInputImageInfo = f.Info, enReconstructMode = MV_FG_RECONSTRUCT_MODE.MV_FG_SPLIT_BY_LINE_2 };
            Assert.Equal(MV_FG_ERR_BUFFER_TOO_SMALL, ip.ReconstructImage(ref rec));
            // Output 0 takes the even lines, (H + 1) / 2 of them, so for H = 48 that is 24 lines
            // of W bytes.
            Assert.Equal(f.W * ((f.H + 1) / 2), rec.stOutputImageInfo[0].nImageBufLen);
            var odd = new byte[n / 2];
            rec.stOutputImageInfo[0].pImageBuf = f.Pin(new byte[n]); rec.stOutputImageInfo[0].nImageBufSize = n;
            rec.stOutputImageInfo[1].pImageBuf = f.Pin(odd); rec.stOutputImageInfo[1].nImageBufSize = n / 2;
            Ok(ip.ReconstructImage(ref rec));
            Assert.Equal(f.H / 2, rec.stOutputImageInfo[1].nHeight);
            Assert.Equal(f.Data.Skip((int)(3 * f.W)).Take((int)f.W), odd.Skip((int)f.W).Take((int)f.W)); // line 3
        }
        using (var f = Frame.Grab(t => t == HBMono8)) // CXP0-CAM2: Mono8 in the stand-in's HB container
        {
            var ip = new CImageProcess(f.Cam);
            var hb = new MV_FG_HB_DECODE_PARAM { pSrcBuf = f.Info.pImageBuf, nSrcLen = f.Info.nImageBufLen };
            Assert.Equal(MV_FG_ERR_BUFFER_TOO_SMALL, ip.HB_Decode(ref hb));
            var px = new byte[hb.nDstBufLen];
            hb.pDstBuf = f.Pin(px); hb.nDstBufSize = (uint)px.Length;
            Ok(ip.HB_Decode(ref hb));
            Assert.Equal(new[] { f.W, f.H, Mono8, f.W * f.H }, new[] { hb.nWidth, hb.nHeight, hb.enDstPixelType, hb.nDstBufLen });
            // The decoded pixels follow x + 2y + 3·Id, which shows that the data inside the HB
            // container is the grabbed frame.
            Assert.Equal(Enumerable.Range(0, px.Length).Select(i => (byte)(i % f.W + 2 * (i / f.W) + 3 * (long)f.Id)), px);
        }
    }

    [Fact] // F12: no renderer; only the port is checked
    public void DisplaysAndDrawsOnAnOpenPort()
    {
        using (var f = Frame.Grab(t => true))
        {
            var ip = new CImageProcess(f.Stream);
            var rect = new MVFG_RECT_INFO { fRight = 9, fBottom = 9 };
            var circle = new MVFG_CIRCLE_INFO { fRadiusX = 3, fRadiusY = 3 };
            var lines = new MVFG_LINES_INFO { fEndX = 9, fEndY = 9 };
            // Any non-zero window handle is accepted, while a zero handle is refused.
            Ok(ip.DisplayOneFrame(new IntPtr(1), ref f.Info));
            Assert.Equal(MV_FG_ERR_INVALID_PARAMETER, ip.DisplayOneFrame(IntPtr.Zero, ref f.Info));
            Assert.Equal(new[] { 0, 0, 0 }, new[] { ip.DrawRect(ref rect), ip.DrawCircle(ref circle), ip.DrawLines(ref lines) });
            // ip was built from the stream, so once the stream is closed both display and drawing
            // fail with MV_FG_ERR_INVALID_HANDLE.
            Ok(f.Stream.CloseStream());
            Assert.Equal(MV_FG_ERR_INVALID_HANDLE, ip.DisplayOneFrame(new IntPtr(1), ref f.Info));
            Assert.Equal(MV_FG_ERR_INVALID_HANDLE, ip.DrawRect(ref rect));
        }
    }
}
