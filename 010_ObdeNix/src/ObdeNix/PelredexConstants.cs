namespace ObdeNix
{
    /// <summary>
    /// Bit masks for 16-bit and 32-bit option words. The UFlag masks are single bits from 0x8000
    /// down to 0x0080, with no two alike. The UFlagOrigin value equals
    /// PelredexCommonFlags.AbsolutePosition.
    /// </summary>
    internal static class PelredexConstants
    {
        public const ushort UFlagMargin          = 0x8000;
        public const ushort UFlagPadding         = 0x4000;
        public const ushort UFlagOrigin          = 0x2000;
        public const ushort UFlagSize            = 0x1000;
        public const ushort UFlagHAlignment		 = 0x0800;
        public const ushort UFlagVAlignment		 = 0x0400;
        public const ushort UFlagHWrapContent    = 0x0200;
        public const ushort UFlagVWrapContent    = 0x0100;
        public const ushort UFlagBackground		 = 0x0080;

        /// <summary>
        /// UExtraFlag1 through UExtraFlag16 cover all sixteen bits of a ushort, one bit each, from
        /// the high bit 0x8000 down to 0x0001.
        /// </summary>
        public const ushort UExtraFlag1 = 0x8000;
        public const ushort UExtraFlag2 = 0x4000;
        public const ushort UExtraFlag3 = 0x2000;
        public const ushort UExtraFlag4 = 0x1000;
        public const ushort UExtraFlag5 = 0x0800;
        public const ushort UExtraFlag6 = 0x0400;
        public const ushort UExtraFlag7 = 0x0200;
        public const ushort UExtraFlag8 = 0x0100;
        public const ushort UExtraFlag9 = 0x0080;
        public const ushort UExtraFlag10 = 0x0040;
        public const ushort UExtraFlag11 = 0x0020;
        public const ushort UExtraFlag12 = 0x0010;
        public const ushort UExtraFlag13 = 0x0008;
        public const ushort UExtraFlag14 = 0x0004;
        public const ushort UExtraFlag15 = 0x0002;
        public const ushort UExtraFlag16 = 0x0001;

        /// <summary>
        /// Same numbers as the DrawOption flags in Pelredex.GraphicsModel, 0x01 and 0x02, so either
        /// can stand for the other.
        /// </summary>
        public const uint UOptionHorizontalWrapContent		= 0x00000001;
        public const uint UOptionVerticalWrapContent		= 0x00000002;

        /// <summary>
        /// The barcode masks use the top four bits of a 16-bit word, so they can be combined in one
        /// value.
        /// </summary>
        public const ushort UBarcodeLinearSimple       = 0x8000;
        public const ushort UBarcodeLinearComplex      = 0x4000;
        public const ushort UBarcodePdf                = 0x2000;
        public const ushort UBarcodeQr                 = 0x1000;
    }
}
