/*
 * Public enums shared across the program, from phone type, fonts, input modes and positioning to
 * UI options and the command codes in PelredexCode. Many members take implicit values counted up
 * from zero or from the last explicit value, so inserting or reordering members changes the
 * numbers of every later member. Where numbers are set by hand, as in PelredexFontStyle,
 * PelredexCommonFlags and parts of PelredexCode, each value is fixed on its own and stays put when
 * members move.
 */
namespace ObdeNix
{ 
    public enum PhoneType
    {
        None,

        iOS, Android,
        WindowsPhone, JavaME,

        Emulator
    }

    public enum PelredexFontFamily
    {
        None,

        Times,
        Arial,
        Courier
    }

    public enum PelredexFontStyle
    {
        /// <summary>
        /// Bold is 1, Italic 2 and Underlined 4, and each combined style is the sum of its parts,
        /// e.g. BoldItalicUnderlined = 1 + 2 + 4 = 7. None is 0xFF, outside that 0–7 range.
        /// </summary>
        None = 0xFF,

        Normal = 0,

        Bold = 1,
        Italic = 2,
        BoldItalic = 3,

        Underlined = 4,
        BoldUnderlined = 5,
        ItalicUnderlined = 6,
        BoldItalicUnderlined = 7,
    }

    public enum PelredexTextAlign
    {
        Left,
        Center,
        Right
    }

    public enum PelredexInputMode
    {
        None,

        Text,
        Numeric,

        SecureText,
        SecureNumeric
    }

    public enum PelredexFunctionCode
    {
        None,

        Positioning,
        Barcodes
    }
    
    public enum PelredexFunctionResult
    {
        OK,

        Failed,
        NotSupported
    }
    
    public enum PelredexPositioningSubcode
    {
        Init   = 0x14,
        Stop   = 0x15
	};

	public enum PelredexPositioningMode
    {
		Approximate  = 1, 
		GPS          = 2, 
		BestAvailable= 3 
	}

    public enum PelredexPositioningErrorCode
    {
        None,			
        ModeUnavailable,     
        Timeout				
	};

    public enum PelredexWrapMode
    {
        None,
        Scale,
        Tile
    }

    public enum PelredexImageFormat
    {
        None,
        Jpeg,
        PNG,
        OptimizedPNG,
        Wavelet
    }        

    public enum PelredexUIMode
    {
        Basic = 0x1,
        NativeBasic = 0x2
    }

    public enum PelredexUIColorScheme
    {
        /// <summary>
        /// None is -1, so Dark starts at 0 and Light gets 1.
        /// </summary>
        None = -1,

        Dark = 0,
        Light
    }

    public enum PelredexWallPaperType
    {
        Color = 0x1,
        Image = 0x2
    }

    public enum PelredexDirection
    {
        /// <summary>
        /// None is 0, so Up through Right take 1 to 4.
        /// </summary>
        None = 0,

        Up,
        Down,
        Left,
        Right
    }

    public enum PelredexDirectionDraw
    {
        Vertical = 0x1,
        Horizontal = 0x2,
        DiagonalDown = 0x3,
        DiagonalUp = 0x4
    }

    public enum PelredexTags
    {
        /// <summary>
        /// Starts at 1, so ControlMode is 2 and FocusedControlID is 3.
        /// </summary>
        InputMode = 1,
        ControlMode,
        FocusedControlID
    }

    /// <summary>
    /// Bits of an object's common flags word. AbsolutePosition is the server's origin flag: an
    /// object sent with its origin is placed there (UFlagOrigin in PelredexConstants).
    /// </summary>
    public enum PelredexCommonFlags : ushort
    {
        AbsolutePosition = 0x2000
    }

    public enum PelredexCode
    {
        /// <summary>
        /// KCmdNull through KCmdFunc take 0 to 4 implicitly.
        /// </summary>
        KCmdNull,

        KCmdLogin,
        KCmdPic,
        KCmdEvent,
        KCmdFunc,
        /// <summary>
        /// These three are decimal literals, 53, 52 and 54 (0x35, 0x34 and 0x36), so their order
        /// here does not set their values. None of them falls inside the ranges starting at 0x11 or
        /// 0x41.
        /// </summary>
        KCmdFuncResult = 53,
        KCmdFuncCall = 52,
        KCmdClientCacheEvent = 54,

        KCmdLoginReq    = 0x11,
        KCmdLoginResponse, //0x12
        KCmdAuthInfoReq,   //0x13
        KCmdAuthInfo,      //0x14
        KCmdClientInfo,    //0x15
        KCmdLogoff,        //0x16
        KCmdLogout,        //0x17
        KCmdSwitchChannel, //0x18
        KCmdSessionData,   //0x19
        KCmdNewPic      = 0x21,
        KCmdBlock,         //0x22
        KCmdScroll,        //0x23
        KCmdWallPaper,     //0x24
        KCmdFragments,     //0x25
        KCmdTextFragments, //0x26
        KCmdBlocksReq,     //0x27
        KCmdKeyEvent,      //0x28
        KCmdControlEvent,  //0x29
        KCmdControlData,   //0x2a
        KCmdChangeZoomF,   //0x2b
        KCmdControls,      //0x2c
        KCmdNewControls,   //0x2d
        KCmdRemoveControls,//0x2e
        KCmdDirectory,     //0x2f
        KCmdDirectoryVersion,//0x30
        KCmdCanvasFlags,   //0x31
        KCmdImage,         //0x32
        KCmdScreenResizeEvent,//0x33

        /// <summary>
        /// From 0x41 each member counts up by one, so KCmdPing ends at 0x57.
        /// </summary>
        KCmdScreen = 0x41,
        KCmdUpdate,
        KCmdLinearLayout,
        KCmdAbsoluteLayout,
        KCmdScrollLayout,
        KCmdGrid,
        KCmdBorder,
        KCmdSelectable,
        KCmdTextLabel,
        KCmdButton,
        KCmdImageButton,
        KCmdTextField,
        KCmdImageBlock,

        KCmdCheckBox,
        KCmdDropBox,
        KCmdList,
        KCmdShapeLine,
        KCmdShapeRectangle,
        KCmdShapeEllipse,
        KCmdShapePolygon,

        KCmdImages,
        KCmdCell,
        KCmdPing
    }
}
