using System;
using System.Runtime.InteropServices;

namespace Cognex.VisionPro
{
    [Guid("5CFFE8A0-9C3C-4a17-9EA7-C09579D80B8E")]
    [ComVisible(true)]
    [Flags]
    public enum CogSerializationOptionsConstantsMine
    {
        /// <summary>
        /// Minimum option. Images and vision results are removed.
        /// </summary>
        Minimum = 0,

        /// <summary>
        /// Vision results are preserved.
        /// </summary>
        Results = 1,

        /// <summary>
        /// Device list is preserved.
        /// </summary>
        DeviceList = 2,

        /// <summary>
        /// Input images are preserved.
        /// </summary>
        InputImages = 256,

        /// <summary>
        /// Output images are preserved.
        /// </summary>
        OutputImages = 512,

        /// <summary>
        /// Terminal images are preserved.
        /// </summary>
        ToolBlockTerminalImages = 1024,

        /// <summary>
        /// All images and vision results are preserved. Same as InputImages | OutputImages | ToolBlockTerminalImages | Results.
        /// </summary>
        All = InputImages | OutputImages | ToolBlockTerminalImages | Results,

        /// <summary>
        /// Data bindings are not serialized.
        /// </summary>
        ExcludeDataBindings = 2048,

        /// <summary>
        /// The acquisition exposure time is preserved.
        /// </summary>
        ExposureTime = 0,

        /// <summary>
        /// The analog gain is preserved.
        /// </summary>
        AnalogGain = ExposureTime,

        /// <summary>
        /// The auto exposure mode is preserved.
        /// </summary>
        AutoExposure = ExposureTime,

        /// <summary>
        /// The camera name is preserved.
        /// </summary>
        CameraName = ExposureTime,

        /// <summary>
        /// The camera sirial number is preserved.
        /// </summary>
        CameraSn = ExposureTime,

        /// <summary>
        /// The acquisition timeout is preserved.
        /// </summary>
        Timeout = ExposureTime,
        /// <summary>
        /// Shares the value 512 with OutputImages, so the two can't be told apart once set.
        /// </summary>
        InputImageRgb24 = OutputImages,
    }
}
