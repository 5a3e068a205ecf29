/*
 * Forwards display, drawing, image-saving, pixel-conversion, decoding and reconstruction requests
 * to native functions. Each call passes the single handle chosen at construction from a device,
 * interface or stream wrapper, together with the caller's parameter struct by reference. Because
 * every struct goes by ref, any fields the native side writes are visible to the caller
 * afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace MvFGCtrlC.NET
{
    public class CImageProcess
    {
        /// <summary>
        /// Stays IntPtr.Zero only if the CDevice constructor gets null; a null CInterface or
        /// CStream throws NullReferenceException instead.
        /// </summary>
        private IntPtr _hPort = System.IntPtr.Zero;

        public CImageProcess(CDevice cDevice)
        {
            if (cDevice == null)
            {
                return;
            }
            _hPort = cDevice.GetHandle();
        }

        public CImageProcess(CInterface cInterface)
        {
            _hPort = cInterface.GetHandle();
        }

        public CImageProcess(CStream cStream)
        {
            _hPort = cStream.GetHandle();
        }

        public Int32 DisplayOneFrame(IntPtr hWnd, ref MV_FG_INPUT_IMAGE_INFO stFrameInfo)
        {
            return CMVFGRefC.MV_FG_DisplayOneFrame(_hPort, hWnd, ref stFrameInfo);
        }

        public Int32 DrawRect(ref MVFG_RECT_INFO stRectInfo)
        {
            return CMVFGRefC.MV_FG_DrawRect(_hPort, ref stRectInfo);
        }

        public Int32 DrawCircle(ref MVFG_CIRCLE_INFO stCircleInfo)
        {
            return CMVFGRefC.MV_FG_DrawCircle(_hPort, ref stCircleInfo);
        }

        public Int32 DrawLines(ref MVFG_LINES_INFO stLinesInfo)
        {
            return CMVFGRefC.MV_FG_DrawLines(_hPort, ref stLinesInfo);
        }

        public Int32 SaveBitmap(ref MV_FG_SAVE_BITMAP_INFO stSaveBitmapInfo)
        {
            return CMVFGRefC.MV_FG_SaveBitmap(_hPort, ref stSaveBitmapInfo);
        }

        public Int32 SaveJpeg(ref MV_FG_SAVE_JPEG_INFO stSaveJpegInfo)
        {
            return CMVFGRefC.MV_FG_SaveJpeg(_hPort, ref stSaveJpegInfo);
        }

        public Int32 SaveTiffToFile(ref MV_FG_SAVE_TIFF_TO_FILE_INFO stSaveTiffInfo)
        {
            return CMVFGRefC.MV_FG_SaveTiffToFile(_hPort, ref stSaveTiffInfo);
        }

        public Int32 SavePngToFile(ref MV_FG_SAVE_PNG_TO_FILE_INFO stSavePngInfo)
        {
            return CMVFGRefC.MV_FG_SavePngToFile(_hPort, ref stSavePngInfo);
        }

        public Int32 ConvertPixelType(ref MV_FG_CONVERT_PIXEL_INFO stConvertPixelInfo)
        {
            return CMVFGRefC.MV_FG_ConvertPixelType(_hPort, ref stConvertPixelInfo);
        }

        public Int32 HB_Decode(ref MV_FG_HB_DECODE_PARAM stDecodeParam)
        {
            return CMVFGRefC.MV_FG_HB_Decode(_hPort, ref stDecodeParam);
        }

        public Int32 DecodeJpeg(ref MV_FG_DECODE_JPEG_PARAM stDecodeParam)
        {
            return CMVFGRefC.MV_FG_DecodeJpeg(_hPort, ref stDecodeParam);
        }

        public Int32 ReconstructImage(ref MV_FG_RECONSTRUCT_INFO stReconstructInfo)
        {
            return CMVFGRefC.MV_FG_ReconstructImage(_hPort, ref stReconstructInfo);
        }
    }

    /// <summary>
    /// Mirrors the native reconstruction parameter block: one input image, eight output image slots
    /// and a mode, followed by reserved words.
    /// </summary>
    public struct MV_FG_RECONSTRUCT_INFO
    {
        public MV_FG_INPUT_IMAGE_INFO stInputImageInfo;
        /// <summary>
        /// ByValArray embeds exactly eight elements inline, so the managed array needs that length;
        /// the constructor below allocates it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public MV_FG_OUTPUT_IMAGE_INFO[] stOutputImageInfo;
        public MV_FG_RECONSTRUCT_MODE enReconstructMode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public UInt32[] nReserved;

        /// <summary>
        /// The argument is ignored; calling this constructor instead of
        /// default(MV_FG_RECONSTRUCT_INFO) allocates both arrays at their SizeConst lengths of 8
        /// and 4, which the default leaves null.
        /// </summary>
        public MV_FG_RECONSTRUCT_INFO(uint nAnyNum)
        {
            stInputImageInfo = new MV_FG_INPUT_IMAGE_INFO();
            stOutputImageInfo = new MV_FG_OUTPUT_IMAGE_INFO[8];
            enReconstructMode = new MV_FG_RECONSTRUCT_MODE();
            nReserved = new UInt32[4];
        }
    }
}
