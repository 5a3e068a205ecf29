// Uses MvFGCtrlC.NET as a caller would: lists the capture cards and their cameras, grabs a few
// frames from the first camera with the driver's buffers, saves the last one as BMP and JPEG.
// Usage: mono MvFGCtrlCNET.Example.exe <output folder>
using System;
using System.IO;
using System.Runtime.InteropServices;
using MvFGCtrlC.NET;

static class Program
{
    /// <summary>
    /// Turns any return other than MV_FG_SUCCESS into an exception that names the step and shows
    /// the code as eight hex digits; a return of -1 reads "OpenDevice failed: 0xFFFFFFFF".
    /// </summary>
    static void Check(int nRet, string strWhat)
    {
        if (nRet != CErrorCode.MV_FG_SUCCESS)
            throw new Exception(string.Format("{0} failed: 0x{1:X8}", strWhat, nRet));
    }

    /// <summary>
    /// Exit codes are 2 for a wrong argument count, 1 when any step throws (its message goes to
    /// stderr) and 0 on success. CreateDirectory leaves an existing folder as it is.
    /// </summary>
    static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: MvFGCtrlCNET.Example.exe <output folder>");
            return 2;
        }
        Directory.CreateDirectory(args[0]);
        try
        {
            Run(args[0]);
            return 0;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex.Message);
            return 1;
        }
    }

    static void Run(string strFolder)
    {
        CSystem cSystem = new CSystem();
        Console.WriteLine("SDK version: " + cSystem.GetSDKVersion());

        // Find the cards of every type, and the cameras on each
        bool bChanged = false;
        uint nCards = 0;
        // OR-ing the five interface-type bits refreshes cards of every type in one call, and
        // GetNumInterfaces then counts them.
        Check(cSystem.UpdateInterfaceList(CParamDefine.MV_FG_GEV_INTERFACE | CParamDefine.MV_FG_U3V_INTERFACE
            | CParamDefine.MV_FG_CAMERALINK_INTERFACE | CParamDefine.MV_FG_CXP_INTERFACE
            | CParamDefine.MV_FG_XoF_INTERFACE, ref bChanged), "UpdateInterfaceList");
        Check(cSystem.GetNumInterfaces(ref nCards), "GetNumInterfaces");
        for (uint i = 0; i < nCards; i++)
        {
            MV_FG_INTERFACE_INFO stCard = new MV_FG_INTERFACE_INFO();
            Check(cSystem.GetInterfaceInfo(i, ref stCard), "GetInterfaceInfo");
            Console.WriteLine("Card {0}: {1} (type {2}, ID {3})", i, stCard.chDisplayName, stCard.nTLayerType, stCard.chInterfaceID);
            CInterface cCard;
            // Each card is opened only to list its cameras and is closed before the next one; card
            // 0 is opened again below for grabbing.
            Check(cSystem.OpenInterface(i, out cCard), "OpenInterface");
            uint nCameras = 0;
            Check(cCard.UpdateDeviceList(ref bChanged), "UpdateDeviceList");
            Check(cCard.GetNumDevices(ref nCameras), "GetNumDevices");
            for (uint j = 0; j < nCameras; j++)
            {
                MV_FG_DEVICE_INFO stCam = new MV_FG_DEVICE_INFO();
                Check(cCard.GetDeviceInfo(j, ref stCam), "GetDeviceInfo");
                Console.WriteLine("  Camera {0}: {1} {2}, serial {3}", j, stCam.chModelName, stCam.chUserDefinedName, stCam.chSerialNumber);
            }
            Check(cCard.CloseInterface(), "CloseInterface");
        }
        if (nCards == 0)
            throw new Exception("no capture card");

        // Open the first camera's first stream and grab a few frames with the driver's buffers
        CInterface cInterface;
        CDevice cDevice;
        CStream cStream;
        Check(cSystem.OpenInterface(0, out cInterface), "OpenInterface");
        Check(cInterface.UpdateDeviceList(ref bChanged), "UpdateDeviceList");
        // Index 0 each time: the first camera on the first card, and that camera's first stream.
        Check(cInterface.OpenDevice(0, out cDevice), "OpenDevice");
        Check(cDevice.OpenStream(0, out cStream), "OpenStream");
        Check(cStream.SetBufferNum(3), "SetBufferNum");
        Check(cStream.StartAcquisition(), "StartAcquisition");

        MV_FG_BUFFER_INFO stFrame = new MV_FG_BUFFER_INFO();
        byte[] frame = null;
        for (int n = 0; n < 5; n++)
        {
            // 1000 is the wait limit passed to the stream; a frame that does not arrive within it
            // makes Check throw and ends the run.
            Check(cStream.GetFrameBuffer(ref stFrame, 1000), "GetFrameBuffer");
            Console.WriteLine("Frame {0}: {1} x {2}, pixel type 0x{3:X8}, {4} bytes",
                stFrame.nFrameID, stFrame.nWidth, stFrame.nHeight, stFrame.enPixelType, stFrame.nFilledSize);
            // The frame is copied out before ReleaseFrameBuffer hands the buffer back. Each pass
            // replaces the copy, so only the fifth frame is saved; a 1920 x 1080 Mono8 frame gives
            // an nFilledSize of 2073600.
            frame = new byte[stFrame.nFilledSize];
            Marshal.Copy(stFrame.pBuffer, frame, 0, frame.Length);
            Check(cStream.ReleaseFrameBuffer(stFrame), "ReleaseFrameBuffer");
        }
        Check(cStream.StopAcquisition(), "StopAcquisition");

        // Save the last frame as BMP and JPEG
        CImageProcess cImage = new CImageProcess(cStream);
        // Pinned so the array cannot move while pImageBuf points into it during the native save
        // calls; the finally unpins it.
        GCHandle hFrame = GCHandle.Alloc(frame, GCHandleType.Pinned);
        try
        {
            MV_FG_INPUT_IMAGE_INFO stImage = new MV_FG_INPUT_IMAGE_INFO();
            stImage.nWidth = stFrame.nWidth;
            stImage.nHeight = stFrame.nHeight;
            stImage.enPixelType = stFrame.enPixelType;
            stImage.pImageBuf = hFrame.AddrOfPinnedObject();
            stImage.nImageBufLen = (uint)frame.Length;

            // Capacity is three bytes per input byte plus 2048 spare: a 1920 x 1080 Mono8 frame
            // gives 2073600 * 3 + 2048 = 6222848.
            uint nOutSize = (uint)frame.Length * 3 + 2048;
            IntPtr pOut = Marshal.AllocHGlobal((int)nOutSize);
            try
            {
                MV_FG_SAVE_BITMAP_INFO stBmp = new MV_FG_SAVE_BITMAP_INFO();
                stBmp.stInputImageInfo = stImage;
                stBmp.pBmpBuf = pOut;
                stBmp.nBmpBufSize = nOutSize;
                Check(cImage.SaveBitmap(ref stBmp), "SaveBitmap");
                // Only nBmpBufLen bytes, the length SaveBitmap wrote back, go to the file, not the
                // full capacity.
                Save(Path.Combine(strFolder, "frame.bmp"), pOut, stBmp.nBmpBufLen);

                MV_FG_SAVE_JPEG_INFO stJpg = new MV_FG_SAVE_JPEG_INFO();
                stJpg.stInputImageInfo = stImage;
                // The JPEG reuses the BMP's output buffer, which works only because the BMP bytes
                // were already written to disk.
                stJpg.pJpgBuf = pOut;
                stJpg.nJpgBufSize = nOutSize;
                stJpg.nJpgQuality = 90;
                Check(cImage.SaveJpeg(ref stJpg), "SaveJpeg");
                Save(Path.Combine(strFolder, "frame.jpg"), pOut, stJpg.nJpgBufLen);
            }
            finally
            {
                Marshal.FreeHGlobal(pOut);
            }
        }
        finally
        {
            hFrame.Free();
        }

        // Closes in reverse of opening: stream, then device, then card.
        Check(cStream.CloseStream(), "CloseStream");
        Check(cDevice.CloseDevice(), "CloseDevice");
        Check(cInterface.CloseInterface(), "CloseInterface");
    }

    /// <summary>
    /// Copies nLen bytes from native memory into a new array and writes them, replacing any file
    /// already at strPath.
    /// </summary>
    static void Save(string strPath, IntPtr pData, uint nLen)
    {
        byte[] data = new byte[nLen];
        Marshal.Copy(pData, data, 0, data.Length);
        File.WriteAllBytes(strPath, data);
        Console.WriteLine("Saved " + strPath);
    }
}
