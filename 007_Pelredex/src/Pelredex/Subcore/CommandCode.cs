/*
 * Byte codes of protocol sections. The code byte follows a section's three-byte length, and
 * PelredexParser.ParseCaption reads it from there.
 */
namespace Pelredex.Subcore
{
    /// <summary>
    /// Section codes of the client protocol, with the values the client uses (PelredexCode in the
    /// emulator).
    /// </summary>
    internal enum CommandCode : byte
    {
        None = 0,
        KCmdLogin = 1,
        KCmdInternalize = 2,
        /// <summary>
        /// This alias has the same value as KCmdInternalize, so turning 2 back into a name may give
        /// either one. A switch can use only one name of the pair as a case label.
        /// </summary>
        Key_Scene = KCmdInternalize,
        KCmdEvent = 3,
        KCmdExternalize = 4,
        /// <summary>
        /// This alias shares the value 4 with KCmdExternalize, so the same switch rule applies.
        /// </summary>
        Key_FuncCall = KCmdExternalize,

        KCmdLoginReq = 0x11,
        KCmdLoginRes = 0x12,
        KCmdClientInfo = 0x15,
        KCmdLogoff = 0x16,
        KCmdLogout = 0x17,
        KCmdSwitchChannel = 0x18,
        KCmdSessionData = 0x19,
        KCmdTerminate = 0x1A,

        KCmdNewPic = 0x21,
        KCmdBlock = 0x22,
        KCmdFragments = 0x25,
        KCmdTextFragments = 0x26,
        KCmdKeyEvent = 0x28,
        KCmdControlEvent = 0x29,
        KCmdControlData = 0x2A,
        KCmdControls = 0x2C,
        KCmdChildCtrls = 0x2D,
        KCmdDirectory = 0x2F,
        /// <summary>
        /// Same value as KCmdDirectory, so the single byte 0x2F stands for both names.
        /// </summary>
        KCmdUpdateDirectory = KCmdDirectory,
        KCmdCanvasFlags = 0x31,
        KCmdScreenResizeEvent = 0x33,
        KCmdFuncCall = 0x34,
        KCmdFuncResult = 0x35,
        KCmdClientCacheEvent = 0x36,

        KCmdSelectable = 0x48,
        KCmdButton = 0x4A,
        KCmdImageButton = 0x4B,
        KCmdTextField = 0x4C,
        KCmdCheckBox = 0x4E,
        KCmdDropBox = 0x4F,
        KCmdList = 0x50,
        Ping = 0x57
    }
}
