using System;
using System.Runtime.InteropServices;
using ixvevo.SmartCenter.Lib;

namespace ixvevo.SmartCenter.Lib.Platform {
    /// <summary>
    /// Field order and sizes must match the native DEVMODE layout. The two 32-character strings
    /// follow the native fixed-size name buffers.
    /// </summary>
    public struct DEVMODE {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmDeviceName;
        public Int16 dmSpecVersion;
        public Int16 dmDriverVersion;
        public Int16 dmSize;
        public Int16 dmDriverExtra;
        public Int32 dmFields;
        public Int32 dmPositionX;
        public Int32 dmPositionY;
        public Int32 dmDisplayOrientation;
        public Int32 dmDisplayFixedOutput;
        public Int16 dmColor;
        public Int16 dmDuplex;
        public Int16 dmYResolution;
        public Int16 dmTTOption;
        public Int16 dmCollate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmFormName;
        public Int16 dmLogPixels;
        public Int16 dmBitsPerPel;
        public Int32 dmPelsWidth;
        public Int32 dmPelsHeight;
        public Int32 dmDisplayFlags;
        public Int32 dmDisplayFrequency;
        public Int32 dmICMMethod;
        public Int32 dmICMIntent;
        public Int32 dmMediaType;
        public Int32 dmDitherType;
        public Int32 dmReserved1;
        public Int32 dmReserved2;
        public Int32 dmPanningWidth;
        public Int32 dmPanningHeight;
    }

    public enum ePlatform
    {
        HPD,
        MCD,
        BNB,
        BPC,
        BWS,
        NA
    }

    /// <summary>
    /// Receives true when the display is in landscape mode.
    /// </summary>
    public delegate void LandScapeDisplayHandler(bool inLandScapeMode);
}
