namespace Cognex.VisionPro
{
    using System;
    using System.Runtime.InteropServices;


    #region States

    ///
    /// <summary>Defines states that describe general properties of code.</summary>
    ///
    /// <remarks>
    /// <para>You can use the constants defined by the <b>CogSerializationOptionsConstantsMine</b> class
    /// with the <see cref="CogSerializerStateConstants"/> class to state more complex properties.</para>
    /// </remarks>
    ///
    /// <seealso cref="CogSerializerStateConstants"/>
    ///
    [System.Runtime.InteropServices.Guid("5CFFE8A0-9C3C-4a17-9EA7-C09579D80B8E")]
    [System.Runtime.InteropServices.ComVisible(true)]
    [Flags]
    public enum CogSerializationOptionsConstantsMine
    {
        #region 常规状态定义

        ///
        /// <summary>Indicates the state composed of simple properties only.</summary>
        ///
        /// <remarks>This property has an integer value of zero.</remarks>
        ///
        Minimum = 0,

        ///
        /// <summary>Indicates the state reserved for result input.</summary>
        ///
        /// <remarks>This property has an integer value of one.</remarks>
        ///
        Results = 1,

        ///
        /// <summary>Indicates the state reserved for device data.</summary>
        ///
        /// <remarks>This property has an integer value of two.</remarks>
        ///
        DeviceList = 2,
        #endregion

        #region 图像相关状态
        ///
        /// <summary>Indicates the state reserved for input images.</summary>
        ///
        /// <remarks>This property has an integer value of 256. However, you should not use
        /// this value to indicate otherwise simple properties that serialize only their
        /// input image.</remarks>
        ///
        InputImages = 0x100, // 0x100 -> 256

        ///
        /// <summary>Indicates the state reserved for output images.</summary>
        ///
        /// <remarks>This property has an integer value of 512. However, you should not use
        /// this value to indicate otherwise simple properties that serialize only their
        /// output image.</remarks>
        ///
        OutputImages = 0x200, // 0x200 -> 512

        ///
        /// <summary>Indicates the state reserved for tool block terminal images.</summary>
        ///
        /// <remarks>This property has an integer value of 1024. Tools serialize both input and 
        /// output images in their minimum state. However, tool blocks must serialize terminal
        /// images separately.</remarks>
        ///
        ToolBlockTerminalImages = 0x400, // 0x400 -> 1024
        #endregion

        #region Composite States

        ///
        /// <summary>Indicates all states.</summary>
        ///
        /// <remarks>This property has an integer value of 1793.</remarks>
        ///
        All = Results |
              InputImages |
              OutputImages |
              ToolBlockTerminalImages,

        #endregion

        #region Specialized States

        ///
        /// <summary>reserved for advanced serialization.</summary>
        ///
        /// <remarks>This property has an integer value of 2048.</remarks>
        ///
        ExcludeDataBindings = 0x800, // 0x800 -> 2048

        #endregion

        #region 相机组件状态标识
        /// <summary>
        /// These five markers all have the value zero, the same as Minimum, so they add no bit when
        /// combined with other flags. A test such as (options &amp; ExposureTime) == ExposureTime,
        /// or HasFlag(ExposureTime), is true for every value, including Minimum. Enum.ToString and
        /// Enum.Parse cannot tell these names from Minimum or from each other.
        /// </summary>
        ExposureTime = 0,       // 曝光参数标识
        AnalogGain = 0,         // 模拟增益标识
        AutoExposure = 0,       // 自动曝光
        /// <summary>
        /// CameraName and CameraSn also share zero, so code that switches on these names must not
        /// rely on them to pick different cases, since duplicate case values do not compile.
        /// </summary>
        CameraName = 0,         // 相机名称标识
        CameraSn = 0,           // 相机序列号标识
        /// <summary>
        /// This has the value 0x200, the same bit as OutputImages. Setting it also sets
        /// OutputImages, and a check for either name passes when the other was set. For example,
        /// Results | InputImageRgb24 gives 513, which equals Results | OutputImages.
        /// </summary>
        InputImageRgb24 = 0x200 // RGB24图像标识
        #endregion

    }
    #endregion

}
