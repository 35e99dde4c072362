using System;

namespace Pelredex.Graphics
{
    // The values that go on the wire follow the client's enums (ObdeNix Enums.cs,
    // PelredexConstants.cs and Pelredex.GraphicsModel.GraphicsDescr.cs).

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom
    }

    public enum TextAlignment
    {
        Left,
        Center,
        Right
    }

    /// <summary>
    /// The client's order: Vertical is 0.
    /// </summary>
    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    /// <summary>
    /// Scroll direction.
    /// </summary>
    public enum Direction
    {
        None,
        Up,
        Down,
        Left,
        Right
    }

    /// <summary>
    /// Direction of a line or a gradient; 1 to 4 as the client's PelredexDirectionDraw.
    /// </summary>
    public enum LineDirection
    {
        None,
        Vertical,
        Horizontal,
        DiagonalDown,
        DiagonalUp
    }

    /// <summary>
    /// How an image brush covers its area.
    /// </summary>
    public enum WrapMode
    {
        None,
        Scale,
        Tile
    }

    /// <summary>
    /// Image encoding; the value is the format byte of an image on the wire.
    /// </summary>
    public enum EncodingFormat
    {
        EFormatJpeg = 1,
        EFormatPng = 2
    }

    /// <summary>
    /// Light is the white background.
    /// </summary>
    public enum ColorScheme
    {
        None = -1,
        Dark = 0,
        Light = 1
    }

    public enum InputMode
    {
        None,
        Text,
        Numeric,
        SecureText,
        SecureNumeric
    }

    [Flags]
    public enum FontStyle
    {
        Regular = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        Strikeout = 8
    }

    /// <summary>
    /// The standard flags word of a section: which of the common fields follow.
    /// </summary>
    [Flags]
    public enum StandardFlags
    {
        EFlagNone = 0,
        EFlagMargin = 0x8000,
        EFlagPadding = 0x4000,
        EFlagOrigin = 0x2000,
        EFlagSize = 0x1000,
        EFlagHAlignment = 0x800,
        EFlagVAlignment = 0x400,
        EFlagWrapContentH = 0x200,
        EFlagWrapContentV = 0x100,
        EFlagBackground = 0x80,
        /// <summary>
        /// A bit the client does not read.
        /// </summary>
        EFlagAttached = 0x40
    }

    /// <summary>
    /// Section codes of the NativeBasic model and of function calls (the client's PelredexCode).
    /// </summary>
    public enum SectionCodes
    {
        KCmdFuncCall = 0x34,
        KCmdScreen = 0x41,
        KCmdLinearLayout = 0x43,
        KCmdAbsoluteLayout = 0x44,
        KCmdGrid = 0x46,
        KCmdBorder = 0x47,
        KCmdSelectable = 0x48,
        KCmdTextLabel = 0x49,
        KCmdButton = 0x4A,
        KCmdImageButton = 0x4B,
        KCmdTextField = 0x4C,
        KCmdImageBlock = 0x4D,
        KCmdCheckBox = 0x4E,
        KCmdDropBox = 0x4F,
        KCmdListBox = 0x50,
        KCmdShapeLine = 0x51,
        KCmdShapeRectangle = 0x52,
        KCmdShapeEllipse = 0x53,
        KCmdShapePolygon = 0x54,
        KCmdImages = 0x55,
        KCmdCell = 0x56
    }

    public enum FuncCodes
    {
        KFuncCodePositioning = 1,
        KFuncCodeBarcodes = 2
    }

    /// <summary>
    /// Result of a device function call; None until the client has answered.
    /// </summary>
    public enum FunctionRC
    {
        None = -1,
        OK = 0,
        Failed = 1,
        NotSupported = 2
    }

    public enum PositioningMode
    {
        None = 0,
        Approximate = 1,
        GPS = 2,
        BestAvailable = 3
    }

    public enum PositioningFunctionRC
    {
        None,
        ModeUnavailable,
        Timeout
    }

    [Flags]
    public enum BarcodeTypes
    {
        LinearSimple = 0x8000,
        LinearComplex = 0x4000,
        Pdf = 0x2000,
        Qr = 0x1000,
        All = LinearSimple | LinearComplex | Pdf | Qr
    }

    public enum LocationOpCodes
    {
        Enable = 0x14,
        Disable = 0x15
    }

    public enum ScreenOrientation
    {
        Landscape,
        Portrait,
        Undefined
    }

    public enum Visibility
    {
        Visible,
        Hidden,
        Collapsed
    }

    public enum SizingType
    {
        FixedSize,
        FillParent,
        WrapContent
    }

    /// <summary>
    /// Which elements a change asks to redraw.
    /// </summary>
    public enum RedrawStrategy
    {
        None,
        This,
        Parent,
        Full,
        Partial
    }

    /// <summary>
    /// Photo images go to the JPEG layer, line images to the PNG layer (Basic model).
    /// </summary>
    public enum ImageType
    {
        PhotoImage,
        LineImage
    }

    /// <summary>
    /// Whether the client holds an image in its cache.
    /// </summary>
    public enum ImageCache
    {
        NotCached,
        Cached
    }
}
