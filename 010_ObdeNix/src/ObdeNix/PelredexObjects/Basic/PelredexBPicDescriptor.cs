/*
 * Shows one picture inside a WPF Canvas as a scrollable grid of tiles, with interactive controls
 * drawn over it. Draw builds the canvas once. It sets a block to half the viewport, cuts the image
 * and text fragments into a buffer of at most 4×4 blocks around the requested region, asks the
 * dispatcher for the blocks around it, draws the controls and links them into a navigation graph.
 * UpdateWithPicDescriptor merges later descriptors for the same PicId into that buffer, and the
 * next Draw attaches and places what it added. The Move methods scroll a few pixels per call and
 * slide the buffer by one column or row near its edge, requesting the newly uncovered strip.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;

using Pelredex;
using Pelredex.GraphicsModel;

using ObdeNix.Data;
using ObdeNix.PelredexObjects.NativeBasic;

namespace ObdeNix.PelredexObjects.Basic
{
    /// <summary>
    /// Carries a picture's geometry, fragments and controls as received. Once Draw has run, it also
    /// owns the canvas, the block buffer and the scroll and focus state built from them.
    /// </summary>
    public class PelredexBPicDescriptor : PelredexCommand
    {
        private const double EPSILON = 0.1;
        private const int COUNT_OF_STEPS = 40;
        /// <summary>
        /// Pixels the view moves on each MoveLeft, MoveRight, MoveTop or MoveBottom call.
        /// </summary>
        private const int STEP = 3;

        /// <summary>
        /// Weight on the distance along the navigation direction, where the sideways centre offset
        /// counts fully. A candidate 100 ahead and 50 aside scores 80 + 50 = 130 and beats one 200
        /// ahead and in line, which scores 160.
        /// </summary>
        private const double WEIGHT = 0.8;
        /// <summary>
        /// Margin by which one control must both start and end past another on an axis before the
        /// two count as neighbours along that axis.
        /// </summary>
        private const double THRESHOLD = 5.0;

        /// <summary>
        /// FocusedControlID 0 means no remembered control, so the first SetNewFocus falls back to
        /// the first control. ControlMode starts true so that Draw applies focus. NewControls stays
        /// null until it is assigned or Draw replaces it with an empty list.
        /// </summary>
        public PelredexBPicDescriptor(IDispatcher dispatcher) : base(PelredexCode.KCmdPic)
        {
            FocusedControlID = 0;
            Fragments = new List<PelredexImageFragment>();
            TextFragments = new List<PelredexImageFragment>();
            
            _dispatcher = dispatcher;
            ControlMode = true;
        }

        #region Properties

        public UInt32 PicId { get; set; }
        /// <summary>
        /// Forwarded unchanged in every block request, and overwritten by UpdateWithPicDescriptor.
        /// </summary>
        public byte ZoomFactor { get; set; }
        /// <summary>
        /// Picture block column held in buffer column 0. The Move methods change it by one when the
        /// buffer slides, and all block and control placement is measured from it.
        /// </summary>
        public byte BufferBaseX { get; set; }
        public byte BufferBaseY { get; set; }

        /// <summary>
        /// UpdateWithPicDescriptor ignores an incoming descriptor whose IsNew is true.
        /// </summary>
        public bool IsNew { get; set; }

        //INFORMATION ABOUT PICTURE
        internal Pelredex.GraphicsModel.PelredexPoint PicOrigin { get; set; }
        /// <summary>
        /// Draw caps the canvas at this size. The Move methods refuse to scroll an axis whose size
        /// fits in two blocks, which is the viewport.
        /// </summary>
        internal Pelredex.GraphicsModel.PelredexSize PicSize { get; set; }

        //INFORMATION ABOUT REQUEST BLOCK
        internal Pelredex.GraphicsModel.PelredexPoint InitialPosition { get; set; }
        /// <summary>
        /// Picture-space rectangle of the content this descriptor carries. Draw and
        /// UpdateWithPicDescriptor turn it into the range of buffer blocks they create.
        /// </summary>
        internal Pelredex.GraphicsModel.PelredexPoint OriginOfBlock { get; set; }
        internal Pelredex.GraphicsModel.PelredexSize SizeOfBlock { get; set; }

        //INFORMATION ABOUT PIC'S TYPE
        public PelredexInputMode InputMode { get; set; }
        /// <summary>
        /// When true, Draw and control removal re-run SetNewFocus. A mouse capture on a control
        /// sets it back to true.
        /// </summary>
        public bool ControlMode { get; set; }
        /// <summary>
        /// Id of the control to focus. It outlives the control objects, so SetNewFocus can find the
        /// same id again after controls are replaced.
        /// </summary>
        public UInt16 FocusedControlID { get; set; }
        /// <summary>
        /// Read by UpdateWithPicDescriptor only on the incoming descriptor. Scrolling Down past
        /// PicSize.Height shifts the existing content up by the excess.
        /// </summary>
        public PelredexDirection ScrollDirection { get; set; }
        public UInt16 ScrollPosition { get; set; }

        //CONTENT OF THE PICTURE
        public PelredexWallPaper WallPaper { get; set; }
        /// <summary>
        /// Image pieces in picture coordinates. Draw and UpdateWithPicDescriptor cut them into
        /// per-block tiles stored as each block's Image.
        /// </summary>
        public List<PelredexImageFragment> Fragments { get; set; }
        /// <summary>
        /// Pieces cut the same way into each block's Text layer, with every pixel equal to
        /// 0xff00ff00 cleared to 0 first.
        /// </summary>
        public List<PelredexImageFragment> TextFragments { get; set; }
        /// <summary>
        /// Controls currently on the canvas; navigation links are computed over exactly this list.
        /// Draw replaces null with an empty list.
        /// </summary>
        public List<PelredexNBObject> NewControls { get; set; }
        public List<PelredexNBObject> RemoveControls { get; set; }

        //VISUAL FEATURES
        internal PelredexImages ImageCache { get; set; }

        /// <summary>
        /// Picture X at the canvas's left edge: picture origin plus the start of the buffer, minus
        /// the current offset. With PicOrigin.X 0, BufferBaseX 1, block width 400 and
        /// _currentPosition.X -100 this gives 500. The result is cast to UInt16.
        /// </summary>
        public UInt16 PositonX {
            get { return (UInt16)(PicOrigin.X + BufferBaseX * _blockWidth - _currentPosition.X); }            
        }

        /// <summary>
        /// Picture Y at the canvas's top edge, computed the same way as PositonX.
        /// </summary>
        public UInt16 PositonY {
            get { return (UInt16)(PicOrigin.Y + BufferBaseY * _blockHeight - _currentPosition.Y); }
        }

        /// <summary>
        /// Null until SetNewFocus, MoveFocus or a mouse capture sets a focused control.
        /// </summary>
        public PelredexNBObject FocusedControl
        {
            get { return _focusedControl; }
        }
       
        #endregion

        #region Draw, MakeObjectDictionary
        /// <summary>
        /// Builds the canvas on the first call and returns that same canvas afterwards; size is the
        /// viewport, and a block is half of it on each axis. Every call re-places all buffered
        /// blocks, attaches any block not yet on the canvas, lifts the controls to the top,
        /// rebuilds the navigation links and, in ControlMode, re-applies focus.
        /// </summary>
        internal Canvas Draw(PelredexSize size)
        {
            if (_canvas == null)
            {
                //Init of Canvas
                _canvas = new Canvas();                
                _canvas.SnapsToDevicePixels = true;                
                // The canvas is never larger than the picture; a smaller viewport clips it to the
                // viewport size.
                if (size.Width < PicSize.Width) _canvas.Width = size.Width;
                else _canvas.Width = PicSize.Width;
                _canvas.HorizontalAlignment = HorizontalAlignment.Center;
                if (size.Height < PicSize.Height) _canvas.Height = size.Height;
                else _canvas.Height = PicSize.Height;
                _canvas.VerticalAlignment = VerticalAlignment.Center;
                
                // Only a plain colour wallpaper is applied; any other wallpaper type leaves the
                // background unset.
                if (WallPaper != null && WallPaper.WallPaperType == PelredexWallPaperType.Color)
                {
                    PelredexColor clr = WallPaper.Color;
                    _canvas.Background = new SolidColorBrush(Color.FromArgb(clr.alpha, clr.red, clr.green, clr.blue));
                }
               
                //Init of blocks dimensions
                _blockWidth = (UInt16)(size.Width / 2);
                // Two blocks span the viewport on each axis, so an 800×600 viewport gives 400×300
                // blocks.
                _blockHeight = (UInt16)(size.Height / 2);                
                // Ceiling of the picture extent over the block width. The 0.5 stops an exact
                // multiple from adding a column: width 1000 with 400-pixel blocks gives 999.5/400
                // + 1 = 3.49, truncated to 3, and width 800 gives 2.
                _numberOfBlocksX = (Byte)((PicSize.Width - PicOrigin.X - 0.5) / _blockWidth + 1);
                _numberOfBlocksY = (Byte)((PicSize.Height - PicOrigin.Y - 0.5) / _blockHeight + 1);                
                
                //Init variables
                _bufferBlockWidth = _numberOfBlocksX < 4 ? _numberOfBlocksX : 4;
                // The buffer uses at most 4 columns and rows, fewer when the picture has fewer
                // blocks. The array itself is always 4×4.
                _bufferBlockHeight = _numberOfBlocksY < 4 ? _numberOfBlocksY : 4;
                _blocks = new PelredexBasicBlock[4, 4];
                // Buffer column of the first block in the requested region. With PicOrigin.X 0,
                // 400-pixel blocks, OriginOfBlock.X 400 and BufferBaseX 0, this is 1.
                int blockOriginX = (int)((OriginOfBlock.X - PicOrigin.X) / _blockWidth) - BufferBaseX;
                int blockOriginY = (int)((OriginOfBlock.Y - PicOrigin.Y) / _blockHeight) - BufferBaseY;
                int countOfBlocksX = (int)((OriginOfBlock.X + SizeOfBlock.Width - PicOrigin.X - 0.5) / _blockWidth);
                // Number of buffer columns the region spans, derived from the index of its last
                // block. The 0.5 keeps an edge that falls on a block boundary in the earlier
                // block. Continuing the example, a SizeOfBlock.Width of 800 gives last index 2 and
                // a span of 2.
                int blockWidth = countOfBlocksX - BufferBaseX - blockOriginX + 1;
                int countOfBlocksY = (int)((OriginOfBlock.Y + SizeOfBlock.Height - PicOrigin.Y - 0.5) / _blockHeight);
                int blockHeight = countOfBlocksY - BufferBaseY - blockOriginY + 1;
                // Shifts the canvas so the requested region starts at the top-left of the view.
                // Region column 1 with 400-pixel blocks gives an X offset of -400.
                _currentPosition = new PelredexPoint(-blockOriginX * _blockWidth, -blockOriginY * _blockHeight);
                // While the buffer starts at the first block, the offset may not exceed the
                // picture origin, so no space left of or above the picture is shown.
                if (BufferBaseX == 0 && _currentPosition.X > PicOrigin.X) _currentPosition = new PelredexPoint(PicOrigin.X, _currentPosition.Y);
                if (BufferBaseY == 0 && _currentPosition.Y > PicOrigin.Y) _currentPosition = new PelredexPoint(_currentPosition.X, PicOrigin.Y);
                // Creates empty blocks only for the requested region, clipped to the buffer. The
                // other cells stay null here; UpdateWithPicDescriptor is the other place that
                // creates blocks.
                for (int i = 0; i < blockWidth; i++)
                {
                    for (int j = 0; j < blockHeight; j++)
                    {
                        if ((blockOriginX + i >= 0) && (blockOriginY + j >= 0) && 
                            (blockOriginX + i < _bufferBlockWidth) && (blockOriginY + j < _bufferBlockHeight))
                        {
                            _blocks[blockOriginX + i, blockOriginY + j] = new PelredexBasicBlock();
                            _blocks[blockOriginX + i, blockOriginY + j].Size = new PelredexSize(_blockWidth, _blockHeight);
                        }
                    }
                }


                //Init of blocks content                
                foreach (PelredexImageFragment fragment in Fragments)
                {
                    // blockStartX is the buffer column holding the fragment's left edge and
                    // fragmentStartX is its offset inside that block. A fragment at picture X 500
                    // with 400-pixel blocks and base 0 lands in column 1 at offset 100.
                    int xOffset = (int)(fragment.Origin.X - PicOrigin.X);
                    int yOffset = (int)(fragment.Origin.Y - PicOrigin.Y);
                    int blockStartX = xOffset / _blockWidth - BufferBaseX;
                    int blockStartY = yOffset / _blockHeight - BufferBaseY;
                    int fragmentStartX = xOffset - (blockStartX + BufferBaseX) * _blockWidth;
                    int fragmentStartY = yOffset - (blockStartY + BufferBaseY) * _blockHeight;
                    // Blocks the fragment spans on this axis. A 600-wide fragment at offset 100
                    // gives (int)(699.5/400) + 1 = 2.
                    int countOfBlocksInFragmentX = (int)((fragmentStartX + fragment.Size.Width - 0.5) / _blockWidth) + 1;
                    int countOfBlocksInFragmentY = (int)((fragmentStartY + fragment.Size.Height - 0.5) / _blockHeight) + 1;
                        
                    // For a BitmapSource, Width is PixelWidth×96/DpiX, so this works out to 96.
                    // Each tile's size in layout units therefore equals its pixel count.
                    double dpiX = fragment.Image.DpiX * fragment.Image.Width / fragment.Image.PixelWidth;
                    double dpiY = fragment.Image.DpiY * fragment.Image.Height / fragment.Image.PixelHeight;
                    for (int i = 0; i < countOfBlocksInFragmentX; i++)
                    {
                        for (int j = 0; j < countOfBlocksInFragmentY; j++)
                        {
                            // Tiles that fall outside the buffer, or on a cell that is still null,
                            // are dropped. Only blocks that already exist receive content.
                            if ((blockStartX + i >= 0) && (blockStartY + j >= 0) && 
                                (blockStartX + i < _bufferBlockWidth) && (blockStartY + j < _bufferBlockHeight) &&
                                (_blocks[blockStartX + i, blockStartY + j] != null))
                            {

                                int copyXOffset, copyXLenght, copyYOffset, copyYLenght;
                                // The first tile takes the fragment from its left edge and fills
                                // its block from fragmentStartX. Each later tile takes a full
                                // block width. In the example, tile 0 copies x 0–299 and tile 1
                                // starts at x 300.
                                if (i == 0) { copyXOffset = 0; copyXLenght = _blockWidth - fragmentStartX; }
                                else { copyXOffset = _blockWidth * i - fragmentStartX; copyXLenght = _blockWidth; }

                                if (j == 0) { copyYOffset = 0; copyYLenght = _blockHeight - fragmentStartY; }
                                else { copyYOffset = _blockHeight - fragmentStartY + _blockHeight * (j - 1); copyYLenght = _blockHeight; }

                                // The last tile is trimmed to the fragment's right edge. Tile 1
                                // above loses 800 − 700 = 100 and copies 300, so 300 + 300 = 600
                                // pixels in total.
                                if (i == countOfBlocksInFragmentX - 1)
                                    copyXLenght -= _blockWidth * countOfBlocksInFragmentX - (fragmentStartX + (int)fragment.Size.Width);
                                if (j == countOfBlocksInFragmentY - 1)
                                    copyYLenght -= _blockHeight * countOfBlocksInFragmentY - (fragmentStartY + (int)fragment.Size.Height);

                                // One UInt32 per pixel with a stride of width×4 bytes, so
                                // fragments are read as 32 bits per pixel. A later fragment
                                // covering the same block replaces that block's Image.
                                UInt32[] pixels = new UInt32[copyXLenght * copyYLenght];
                                fragment.Image.CopyPixels(new Int32Rect(copyXOffset, copyYOffset, copyXLenght, copyYLenght),
                                                          pixels, copyXLenght * 4, 0);
                                _blocks[blockStartX + i, blockStartY + j].Image =
                                    BitmapSource.Create(copyXLenght, copyYLenght, dpiX, dpiY, fragment.Image.Format,
                                                        null, pixels, copyXLenght * 4);
                                // Only the first tile on each axis is inset inside its block;
                                // every later tile starts at the block's edge.
                                _blocks[blockStartX + i, blockStartY + j].ImageOffset =
                                    new PelredexPoint((i == 0) ? fragmentStartX : 0, (j == 0) ? fragmentStartY : 0);
                            }
                        }
                    }
                }
                // Text fragments go through the same slicing into each block's Text and
                // TextOffset. The X copy offset below is written differently but equals the image
                // case.
                foreach (PelredexImageFragment fragment in TextFragments)
                {
                    int xOffset = (int)(fragment.Origin.X - PicOrigin.X);
                    int yOffset = (int)(fragment.Origin.Y - PicOrigin.Y);
                    int blockStartX = xOffset / _blockWidth - BufferBaseX;
                    int blockStartY = yOffset / _blockHeight - BufferBaseY;
                    int fragmentStartX = xOffset - (blockStartX + BufferBaseX) * _blockWidth;
                    int fragmentStartY = yOffset - (blockStartY + BufferBaseY) * _blockHeight;
                    int countOfBlocksInFragmentX = (int)((fragmentStartX + fragment.Size.Width - 0.5) / _blockWidth) + 1;
                    int countOfBlocksInFragmentY = (int)((fragmentStartY + fragment.Size.Height - 0.5) / _blockHeight) + 1;

                    double dpiX = fragment.Image.DpiX * fragment.Image.Width / fragment.Image.PixelWidth;
                    double dpiY = fragment.Image.DpiY * fragment.Image.Height / fragment.Image.PixelHeight;
                    for (int i = 0; i < countOfBlocksInFragmentX; i++)
                    {
                        for (int j = 0; j < countOfBlocksInFragmentY; j++)
                        {
                            if ((blockStartX + i >= 0) && (blockStartY + j >= 0)
                                && (blockStartX + i < _bufferBlockWidth) && (blockStartY + j < _bufferBlockHeight) &&
                                (_blocks[blockStartX + i, blockStartY + j] != null))
                            {
                                int copyXOffset, copyXLenght, copyYOffset, copyYLenght;
                                if (i == 0) { copyXOffset = 0; copyXLenght = _blockWidth - fragmentStartX; }
                                else
                                {
                                    copyXOffset = _blockWidth - fragmentStartX + _blockWidth * (i - 1);
                                    copyXLenght = _blockWidth;
                                }

                                if (j == 0) { copyYOffset = 0; copyYLenght = _blockHeight - fragmentStartY; }
                                else
                                {
                                    copyYOffset = _blockHeight - fragmentStartY + _blockHeight * (j - 1);
                                    copyYLenght = _blockHeight;
                                }

                                if (i == countOfBlocksInFragmentX - 1)
                                    copyXLenght -= _blockWidth * countOfBlocksInFragmentX - (fragmentStartX + (int)fragment.Size.Width);
                                if (j == countOfBlocksInFragmentY - 1)
                                    copyYLenght -= _blockHeight * countOfBlocksInFragmentY - (fragmentStartY + (int)fragment.Size.Height);

                                UInt32[] pixels = new UInt32[copyXLenght * copyYLenght];
                                fragment.Image.CopyPixels(new Int32Rect(copyXOffset, copyYOffset, copyXLenght, copyYLenght),
                                                          pixels, copyXLenght * 4, 0);
                                // Each pixel exactly equal to 0xff00ff00 becomes 0 before the tile
                                // is built. Every other value, including near matches, is kept.
                                for (int numPixel = 0; numPixel < pixels.Length; numPixel++)
                                {
                                    if (pixels[numPixel] == 0xff00ff00)
                                    {
                                        pixels[numPixel] = 0x00000000;
                                    }
                                }
                                _blocks[blockStartX + i, blockStartY + j].Text =
                                    BitmapSource.Create(copyXLenght, copyYLenght, dpiX, dpiY, fragment.Image.Format,
                                                        null, pixels, copyXLenght * 4);
                                    
                                _blocks[blockStartX + i, blockStartY + j].TextOffset =
                                    new PelredexPoint((i == 0) ? fragmentStartX : 0, (j == 0) ? fragmentStartY : 0);
                            }
                        }
                    }
                }              

                //Loading nearby blocks
                BlockEventArgs args;
                // Buffer cells left to fill on each side of the requested region. With buffer
                // width 4, region column 1 and a span of 2, one column is missing on the left and
                // one on the right.
                int leftCount = blockOriginX;
                int topCount = blockOriginY;
                int rightCount = _bufferBlockWidth - blockOriginX - blockWidth;
                int bottomCount = _bufferBlockHeight - blockOriginY - blockHeight;
                // The left and right requests span the full buffer height, top and bottom counts
                // included, so they cover the corners. The top and bottom requests cover only the
                // region's columns, so no cell is requested twice.
                if (leftCount > 0)
                {
                    args = new BlockEventArgs();
                    args.ZoomFactor = ZoomFactor;
                    args.BufferBaseX = BufferBaseX;
                    args.BufferBaseY = BufferBaseY;
                    args.PicId = PicId;
                    // Block requests use picture block indices, with the buffer base added back,
                    // and the size is a count of blocks, not pixels.
                    args.BlockOrigin = new PelredexPoint(BufferBaseX + blockOriginX - leftCount, BufferBaseY + blockOriginY - topCount);
                    args.BlockSize = new PelredexSize(leftCount, blockHeight + topCount + bottomCount);
                    _dispatcher.OnBlockRequest(this, args);
                }
                if (rightCount > 0)
                {
                    args = new BlockEventArgs();
                    args.ZoomFactor = ZoomFactor;
                    args.BufferBaseX = BufferBaseX;
                    args.BufferBaseY = BufferBaseY;
                    args.PicId = PicId;
                    args.BlockOrigin = new PelredexPoint(BufferBaseX + blockOriginX + blockWidth, BufferBaseY + blockOriginY - topCount);
                    args.BlockSize = new PelredexSize(rightCount, blockHeight + topCount + bottomCount);
                    _dispatcher.OnBlockRequest(this, args);
                }
                if (topCount > 0)
                {
                    args = new BlockEventArgs();
                    args.ZoomFactor = ZoomFactor;
                    args.BufferBaseX = BufferBaseX;
                    args.BufferBaseY = BufferBaseY;
                    args.PicId = PicId;
                    args.BlockOrigin = new PelredexPoint(BufferBaseX + blockOriginX, BufferBaseY + blockOriginY - topCount);
                    args.BlockSize = new PelredexSize(blockWidth, topCount);
                    _dispatcher.OnBlockRequest(this, args);
                }
                if (bottomCount > 0)
                {
                    args = new BlockEventArgs();
                    args.ZoomFactor = ZoomFactor;
                    args.BufferBaseX = BufferBaseX;
                    args.BufferBaseY = BufferBaseY;
                    args.PicId = PicId;
                    args.BlockOrigin = new PelredexPoint(BufferBaseX + blockOriginX, BufferBaseY + blockOriginY + blockHeight);
                    args.BlockSize = new PelredexSize(blockWidth, bottomCount);
                    _dispatcher.OnBlockRequest(this, args);
                }
                
                // Controls are initialised, measured against the viewport and drawn only when the
                // canvas is first built. Controls arriving later are drawn by
                // UpdateWithPicDescriptor.
                if (NewControls != null)
                {
                    foreach (PelredexNBObject controlModel in NewControls)
                    {
                        //Properties, Loading, Initialization
                        controlModel.Initialize(_dispatcher);
                        controlModel.Model.Measure(size);
                        controlModel.Model.Arrange();

                        //Drawing Control
                        FrameworkElement controlView = controlModel.DrawControl();                        
                        // Maps picture coordinates to canvas coordinates: subtract the picture
                        // origin and the buffer start, then add the scroll offset. Blocks and
                        // UpdateCanvas use the same mapping.
                        Canvas.SetLeft(controlView,
                            controlModel.Origin.Value.X - BufferBaseX * _blockWidth - PicOrigin.X + _currentPosition.X);
                        Canvas.SetTop(controlView,
                            controlModel.Origin.Value.Y - BufferBaseY * _blockHeight - PicOrigin.Y + _currentPosition.Y);
                        _canvas.Children.Add(controlView);                        
                    }
                }
                else NewControls = new List<PelredexNBObject>();                

            }//if (_canvas == null) conditional 
            
            // Runs on every call. Places each buffered block by its cell and the scroll offset,
            // and attaches any block whose element has no parent yet, such as one created by
            // UpdateWithPicDescriptor after the first Draw.
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    if (_blocks[i, j] != null)
                    {
                        FrameworkElement grid = _blocks[i, j].GetBlock();
                        Canvas.SetLeft(grid, i * _blockWidth + _currentPosition.X);
                        Canvas.SetTop(grid, j * _blockHeight + _currentPosition.Y);
                        if (grid.Parent == null)
                        {
                            _canvas.Children.Add(grid);
                            _blocks[i, j].ParentCanvas = _canvas;
                        }
                    }
                }
            }

            //CHANGING ZINDEX FOR CONTROLS
            foreach (PelredexNBObject controlModel in NewControls)
            {
                // Removing and re-adding puts the element last in Children, so it draws above
                // every block attached earlier.
                _canvas.Children.Remove(controlModel.GetObject()); //it uses for changing of z-index
                _canvas.Children.Add(controlModel.GetObject());

                // Cleared here so the navigation pass below can mark which controls some other
                // control links to.
                controlModel.HasInputObjects = false;
            }

            //DEFINING OF INPUT OBJECTS FOR EACH CONTROLMODEL
            foreach (PelredexNBObject controlModel in NewControls)
            {
                // A control with no neighbour on an axis points at itself. The checks below use
                // this to tell the first candidate from later ones.
                controlModel.LeftObject = controlModel;
                controlModel.TopObject = controlModel;
                controlModel.RightObject = controlModel;
                controlModel.BottomObject = controlModel;
                foreach (PelredexNBObject newObject in NewControls)
                {
                    // Two controls are horizontal neighbours when one starts more than THRESHOLD
                    // to the right of the other and also ends more than THRESHOLD past it.
                    // Controls that nearly share a left or right edge are not.
                    if (controlModel != newObject)
                    {
                        //RIGHT OR LEFT OBJECTS SELECTION
                        if ((controlModel.Origin.Value.X > newObject.Origin.Value.X + THRESHOLD && controlModel.Origin.Value.X + 
                            controlModel.Size.Width > newObject.Origin.Value.X + newObject.Size.Width + THRESHOLD) || 
                            (newObject.Origin.Value.X > controlModel.Origin.Value.X + THRESHOLD &&
                            newObject.Origin.Value.X + newObject.Size.Width > controlModel.Origin.Value.X + controlModel.Size.Width + THRESHOLD))
                        {
                            // The first horizontal candidate becomes both the left and the right
                            // neighbour; later candidates compete for each side by score.
                            if (controlModel.RightObject == controlModel)
                            {
                                controlModel.RightObject = newObject;
                                controlModel.LeftObject = newObject;
                            }
                            else
                            {
                                // The right neighbour has the smallest weighted rightward gap plus
                                // vertical centre offset. DistanceLeft adds twice the picture
                                // width to controls lying to the left. They stay eligible but lose
                                // to any control on the right, so navigation wraps around only
                                // when nothing lies to the right.
                                if (DistanceLeft(controlModel, controlModel.RightObject) * WEIGHT + DistanceVertical(controlModel, controlModel.RightObject) >
                                    DistanceLeft(controlModel, newObject) * WEIGHT + DistanceVertical(controlModel, newObject))
                                {
                                    controlModel.RightObject = newObject;
                                }

                                // The left neighbour uses the mirrored score on right edges, with
                                // controls to the right wrapped the same way.
                                if (DistanceRight(controlModel.LeftObject, controlModel) * WEIGHT + DistanceVertical(controlModel.LeftObject, controlModel) >
                                    DistanceRight(newObject, controlModel) * WEIGHT + DistanceVertical(newObject, controlModel))
                                {
                                    controlModel.LeftObject = newObject;
                                }
                            }
                        }
                        //TOP OR BOTTOM OBJECTS SELECTION
                        if ((controlModel.Origin.Value.Y > newObject.Origin.Value.Y + THRESHOLD && controlModel.Origin.Value.Y + 
                            controlModel.Size.Height > newObject.Origin.Value.Y + newObject.Size.Height + THRESHOLD) ||
                            (newObject.Origin.Value.Y > controlModel.Origin.Value.Y + THRESHOLD &&
                            newObject.Origin.Value.Y + newObject.Size.Height > controlModel.Origin.Value.Y + controlModel.Size.Height + THRESHOLD))
                        {
                            // Same selection on the vertical axis; the first candidate becomes
                            // both the top and the bottom neighbour.
                            if (controlModel.TopObject == controlModel)
                            {
                                controlModel.TopObject = newObject;
                                controlModel.BottomObject = newObject;
                            }
                            else
                            {
                                if (DistanceTop(controlModel, controlModel.BottomObject) * WEIGHT + DistanceHorizontal(controlModel, controlModel.BottomObject) >
                                    DistanceTop(controlModel, newObject) * WEIGHT + DistanceHorizontal(controlModel, newObject))
                                {
                                    controlModel.BottomObject = newObject;
                                }

                                if (DistanceBottom(controlModel.TopObject, controlModel) * WEIGHT + DistanceHorizontal(controlModel.TopObject, controlModel) >
                                    DistanceBottom(newObject, controlModel) * WEIGHT + DistanceHorizontal(newObject, controlModel))
                                {
                                    controlModel.TopObject = newObject;
                                }
                            }
                        }
                    }
                }
                // Marks the chosen neighbours as having an incoming link. Any control still
                // unmarked after the loop is one that no other control's link points to.
                if (controlModel.LeftObject != controlModel)
                {
                    controlModel.LeftObject.HasInputObjects = true;
                    controlModel.RightObject.HasInputObjects = true;
                }
                if (controlModel.TopObject != controlModel)
                {
                    controlModel.TopObject.HasInputObjects = true;
                    controlModel.BottomObject.HasInputObjects = true;
                }
            }
            //FORCING TO COMPLETE TOP, BOTTOM, LEFT OR RIGHT OBJECTS DEFINITION
            foreach (PelredexNBObject controlModel in NewControls)
            {
                // A control nothing links to is spliced into its left neighbour's right link and
                // its top neighbour's bottom link, so navigation can reach it. On an axis where it
                // has no neighbour, its links point at itself and the splice leaves them
                // unchanged.
                if (!controlModel.HasInputObjects)
                {
                    controlModel.RightObject = controlModel.LeftObject.RightObject;
                    controlModel.LeftObject.RightObject = controlModel;

                    controlModel.BottomObject = controlModel.TopObject.BottomObject;
                    controlModel.TopObject.BottomObject = controlModel;
                }
            }
            // Re-applies the remembered focus, or the first control's, each time Draw runs in
            // control mode.
            if (ControlMode)
            {
                SetNewFocus();
            }

            return _canvas;
        }

        /// <summary>
        /// Left-edge gap going right from obj1 to obj2. A negative gap gets twice the picture width
        /// added, so with width 1000 a control 100 to the left scores 1900.
        /// </summary>
        private double DistanceLeft(PelredexNBObject obj1, PelredexNBObject obj2)
        {
            double distance = obj2.Origin.Value.X - obj1.Origin.Value.X;
            if (distance < 0) distance += PicSize.Width * 2;
            return distance;
        }

        /// <summary>
        /// Right-edge gap from obj1 to obj2, wrapped the same way. The left-neighbour score passes
        /// the candidate first.
        /// </summary>
        private double DistanceRight(PelredexNBObject obj1, PelredexNBObject obj2)
        {
            double distance = obj2.Origin.Value.X + obj2.Size.Width - obj1.Origin.Value.X - obj1.Size.Width;
            if (distance < 0) distance += PicSize.Width * 2;
            return distance;
        }

        /// <summary>
        /// Horizontal distance between centres, computed as half the sum of the left-edge and
        /// right-edge gaps. It is made positive and folded past half the width, so with width 1000
        /// a gap of 700 counts as 300.
        /// </summary>
        private double DistanceHorizontal(PelredexNBObject obj1, PelredexNBObject obj2)
        {
            double distance = (obj2.Origin.Value.X - obj1.Origin.Value.X + obj2.Origin.Value.X + obj2.Size.Width -
                obj1.Origin.Value.X - obj1.Size.Width) / 2;
            if (distance < 0) distance = -distance;
            if (distance > PicSize.Width / 2) distance = PicSize.Width - distance;
            return distance;
        }

        /// <summary>
        /// Top-edge gap going down from obj1 to obj2, with negative gaps pushed back by twice the
        /// picture height.
        /// </summary>
        private double DistanceTop(PelredexNBObject obj1, PelredexNBObject obj2)
        {
            double distance = obj2.Origin.Value.Y - obj1.Origin.Value.Y;
            if (distance < 0) distance += PicSize.Height * 2;
            return distance;
        }

        /// <summary>
        /// Bottom-edge gap from obj1 to obj2, wrapped like DistanceTop.
        /// </summary>
        private double DistanceBottom(PelredexNBObject obj1, PelredexNBObject obj2)
        {
            double distance = obj2.Origin.Value.Y + obj2.Size.Height - obj1.Origin.Value.Y - obj1.Size.Height;
            if (distance < 0) distance += PicSize.Height * 2;
            return distance;
        }

        /// <summary>
        /// Vertical distance between centres, made positive and folded past half the picture
        /// height.
        /// </summary>
        private double DistanceVertical(PelredexNBObject obj1, PelredexNBObject obj2)
        {
            double distance = (obj2.Origin.Value.Y - obj1.Origin.Value.Y + obj2.Origin.Value.Y + obj2.Size.Height -
                obj1.Origin.Value.Y - obj1.Size.Height) / 2;
            if (distance < 0) distance = -distance;
            if (distance > PicSize.Height / 2) distance = PicSize.Height - distance;
            return distance;
        }

        /// <summary>
        /// Adds every current control under its ControlId. Dictionary.Add throws if an id is
        /// already in dict, including when two controls share one. Does nothing while NewControls
        /// is null.
        /// </summary>
        public void MakeObjectDictionary(Dictionary<UInt16, PelredexNBObject> dict)
        {
            if (NewControls != null)
            {
                foreach (PelredexNBObject obj in NewControls)
                {
                    dict.Add(obj.ControlId, obj);
                }
            }
        }
       #endregion

        #region CacheProcessing (UpdateWithPicDescriptor) /* Method for BPictureCache */
        /// <summary>
        /// Merges a later descriptor for the same picture into this live one; other pictures, and
        /// any descriptor flagged IsNew, are ignored. It relies on the canvas, buffer and block
        /// size that Draw sets up, so Draw must run first. It does not attach new blocks or rebuild
        /// navigation links; the next Draw does both.
        /// </summary>
        public void UpdateWithPicDescriptor(PelredexBPicDescriptor newDescriptor)
        {
            if (PicId == newDescriptor.PicId)
            {
                if (!newDescriptor.IsNew)
                {
                    ZoomFactor = newDescriptor.ZoomFactor;
                    // Scrolling down past the picture height moves all existing fragments and
                    // controls up by the excess. ScrollPosition 1200 over height 1000 shifts them
                    // 200 up. Only stored origins change; tiles already cut are not redrawn here.
                    if (newDescriptor.ScrollDirection == PelredexDirection.Down &&
                        newDescriptor.ScrollPosition > PicSize.Height)
                    {
                        
                        double offset = newDescriptor.ScrollPosition - PicSize.Height;
                        foreach(PelredexImageFragment fragment in Fragments)
                        {
                            fragment.Origin = new PelredexPoint(fragment.Origin.X, fragment.Origin.Y - offset);
                        }
                        foreach (PelredexImageFragment fragment in TextFragments)
                        {
                            fragment.Origin = new PelredexPoint(fragment.Origin.X, fragment.Origin.Y - offset);
                        }
                        foreach (PelredexNBObject control in NewControls)
                        {
                            control.Origin = new PelredexPoint(control.Origin.Value.X, control.Origin.Value.Y - offset);
                        }
                        
                    }

                    //Properties, Loading, Initialization
                    int blockOriginX = (int)((newDescriptor.OriginOfBlock.X - PicOrigin.X) / _blockWidth) - BufferBaseX;
                    int blockOriginY = (int)((newDescriptor.OriginOfBlock.Y - PicOrigin.Y) / _blockHeight) - BufferBaseY;
                    int countOfBlocksX = (int)((newDescriptor.OriginOfBlock.X + newDescriptor.SizeOfBlock.Width - PicOrigin.X - 0.5) / _blockWidth);
                    int blockWidth = countOfBlocksX - BufferBaseX - blockOriginX + 1;
                    int countOfBlocksY = (int)((newDescriptor.OriginOfBlock.Y + newDescriptor.SizeOfBlock.Height - PicOrigin.Y - 0.5) / _blockHeight);
                    int blockHeight = countOfBlocksY - BufferBaseY - blockOriginY + 1;
                    
                    for (int i = 0; i < blockWidth; i++)
                    {
                        for (int j = 0; j < blockHeight; j++)
                        {
                            if ((blockOriginX + i >= 0) && (blockOriginY + j >= 0) &&
                                (blockOriginX + i < _bufferBlockWidth) && (blockOriginY + j < _bufferBlockHeight))
                            {
                                // Blocks already in the region are replaced by empty ones and
                                // their old elements leave the canvas, so new content never mixes
                                // with old tiles.
                                if (_blocks[blockOriginX + i, blockOriginY + j] != null)
                                    _canvas.Children.Remove(_blocks[blockOriginX + i, blockOriginY + j].GetBlock());
                                _blocks[blockOriginX + i, blockOriginY + j] = new PelredexBasicBlock();
                                _blocks[blockOriginX + i, blockOriginY + j].Size = new PelredexSize(_blockWidth, _blockHeight);
                            }
                        }
                    }

                    //Init of blocks content                
                    foreach (PelredexImageFragment fragment in newDescriptor.Fragments)
                    {
                        // Same tile slicing as Draw, applied to the incoming image fragments.
                        int xOffset = (int)(fragment.Origin.X - PicOrigin.X);
                        int yOffset = (int)(fragment.Origin.Y - PicOrigin.Y);
                        int blockStartX = xOffset / _blockWidth - BufferBaseX;
                        int blockStartY = yOffset / _blockHeight - BufferBaseY;
                        int fragmentStartX = xOffset - (blockStartX + BufferBaseX) * _blockWidth;
                        int fragmentStartY = yOffset - (blockStartY + BufferBaseY) * _blockHeight;
                        int countOfBlocksInFragmentX = (int)((fragmentStartX + fragment.Size.Width - 0.5) / _blockWidth) + 1;
                        int countOfBlocksInFragmentY = (int)((fragmentStartY + fragment.Size.Height - 0.5) / _blockHeight) + 1;

                        double dpiX = fragment.Image.DpiX * fragment.Image.Width / fragment.Image.PixelWidth;
                        double dpiY = fragment.Image.DpiY * fragment.Image.Height / fragment.Image.PixelHeight;
                        for (int i = 0; i < countOfBlocksInFragmentX; i++)
                        {
                            for (int j = 0; j < countOfBlocksInFragmentY; j++)
                            {
                                if ((blockStartX + i >= 0) && (blockStartY + j >= 0) &&
                                    (blockStartX + i < _bufferBlockWidth) && (blockStartY + j < _bufferBlockHeight) &&
                                    (_blocks[blockStartX + i, blockStartY + j] != null))
                                {

                                    int copyXOffset, copyXLenght, copyYOffset, copyYLenght;
                                    if (i == 0) { copyXOffset = 0; copyXLenght = _blockWidth - fragmentStartX; }
                                    else { copyXOffset = _blockWidth * i - fragmentStartX; copyXLenght = _blockWidth; }

                                    if (j == 0) { copyYOffset = 0; copyYLenght = _blockHeight - fragmentStartY; }
                                    else { copyYOffset = _blockHeight - fragmentStartY + _blockHeight * (j - 1); copyYLenght = _blockHeight; }

                                    if (i == countOfBlocksInFragmentX - 1)
                                        copyXLenght -= _blockWidth * countOfBlocksInFragmentX - (fragmentStartX + (int)fragment.Size.Width);
                                    if (j == countOfBlocksInFragmentY - 1)
                                        copyYLenght -= _blockHeight * countOfBlocksInFragmentY - (fragmentStartY + (int)fragment.Size.Height);

                                    UInt32[] pixels = new UInt32[copyXLenght * copyYLenght];
                                    fragment.Image.CopyPixels(new Int32Rect(copyXOffset, copyYOffset, copyXLenght, copyYLenght),
                                                              pixels, copyXLenght * 4, 0);
                                    _blocks[blockStartX + i, blockStartY + j].Image =
                                        BitmapSource.Create(copyXLenght, copyYLenght, dpiX, dpiY, fragment.Image.Format,
                                                            null, pixels, copyXLenght * 4);
                                    _blocks[blockStartX + i, blockStartY + j].ImageOffset =
                                        new PelredexPoint((i == 0) ? fragmentStartX : 0, (j == 0) ? fragmentStartY : 0);
                                }
                            }
                        }
                    }
                    // Same text slicing and 0xff00ff00 clearing as Draw, applied to the incoming
                    // text fragments.
                    foreach (PelredexImageFragment fragment in newDescriptor.TextFragments)
                    {
                        int xOffset = (int)(fragment.Origin.X - PicOrigin.X);
                        int yOffset = (int)(fragment.Origin.Y - PicOrigin.Y);
                        int blockStartX = xOffset / _blockWidth - BufferBaseX;
                        int blockStartY = yOffset / _blockHeight - BufferBaseY;
                        int fragmentStartX = xOffset - (blockStartX + BufferBaseX) * _blockWidth;
                        int fragmentStartY = yOffset - (blockStartY + BufferBaseY) * _blockHeight;
                        int countOfBlocksInFragmentX = (int)((fragmentStartX + fragment.Size.Width - 0.5) / _blockWidth) + 1;
                        int countOfBlocksInFragmentY = (int)((fragmentStartY + fragment.Size.Height - 0.5) / _blockHeight) + 1;

                        double dpiX = fragment.Image.DpiX * fragment.Image.Width / fragment.Image.PixelWidth;
                        double dpiY = fragment.Image.DpiY * fragment.Image.Height / fragment.Image.PixelHeight;
                        for (int i = 0; i < countOfBlocksInFragmentX; i++)
                        {
                            for (int j = 0; j < countOfBlocksInFragmentY; j++)
                            {
                                if ((blockStartX + i >= 0) && (blockStartY + j >= 0)
                                    && (blockStartX + i < _bufferBlockWidth) && (blockStartY + j < _bufferBlockHeight) &&
                                    (_blocks[blockStartX + i, blockStartY + j] != null))
                                {
                                    int copyXOffset, copyXLenght, copyYOffset, copyYLenght;
                                    if (i == 0) { copyXOffset = 0; copyXLenght = _blockWidth - fragmentStartX; }
                                    else
                                    {
                                        copyXOffset = _blockWidth - fragmentStartX + _blockWidth * (i - 1);
                                        copyXLenght = _blockWidth;
                                    }

                                    if (j == 0) { copyYOffset = 0; copyYLenght = _blockHeight - fragmentStartY; }
                                    else
                                    {
                                        copyYOffset = _blockHeight - fragmentStartY + _blockHeight * (j - 1);
                                        copyYLenght = _blockHeight;
                                    }

                                    if (i == countOfBlocksInFragmentX - 1)
                                        copyXLenght -= _blockWidth * countOfBlocksInFragmentX - (fragmentStartX + (int)fragment.Size.Width);
                                    if (j == countOfBlocksInFragmentY - 1)
                                        copyYLenght -= _blockHeight * countOfBlocksInFragmentY - (fragmentStartY + (int)fragment.Size.Height);

                                    UInt32[] pixels = new UInt32[copyXLenght * copyYLenght];
                                    fragment.Image.CopyPixels(new Int32Rect(copyXOffset, copyYOffset, copyXLenght, copyYLenght),
                                                              pixels, copyXLenght * 4, 0);

                                    for (int numPixel = 0; numPixel < pixels.Length; numPixel++)
                                    {
                                        if (pixels[numPixel] == 0xff00ff00)
                                        {
                                            pixels[numPixel] = 0x00000000;
                                        }                                        
                                    }

                                    _blocks[blockStartX + i, blockStartY + j].Text =
                                        BitmapSource.Create(copyXLenght, copyYLenght, dpiX, dpiY, fragment.Image.Format,
                                                            null, pixels, copyXLenght * 4);

                                    _blocks[blockStartX + i, blockStartY + j].TextOffset =
                                        new PelredexPoint((i == 0) ? fragmentStartX : 0, (j == 0) ? fragmentStartY : 0);
                                }
                            }
                        }
                    }
                    if (newDescriptor.NewControls != null)
                    {
                        foreach (PelredexNBObject controlModel in newDescriptor.NewControls)
                        {
                            // An incoming control equal to one already listed replaces it. The
                            // Removing flag is set on the incoming model, and the listed control's
                            // element and list entry are removed before the new one is drawn.
                            if (NewControls.Contains(controlModel))
                            {
                                controlModel.Removing = true;
                                _canvas.Children.Remove(NewControls.Find(newObj => newObj.Equals(controlModel)).GetObject());
                                NewControls.Remove(controlModel);
                            }
                            //Properties, Loading, Initialization
                            controlModel.Initialize(_dispatcher);
                            controlModel.Model.Measure(newDescriptor.PicSize);
                            controlModel.Model.Arrange();

                            //Drawing Control
                            FrameworkElement controlView = controlModel.DrawControl();                                                        
                            // Placed with this descriptor's current base and scroll offset,
                            // matching where UpdateCanvas would put it.
                            Canvas.SetLeft(controlView, controlModel.Origin.Value.X - BufferBaseX * _blockWidth - PicOrigin.X + _currentPosition.X);
                            Canvas.SetTop(controlView, controlModel.Origin.Value.Y - BufferBaseY * _blockHeight - PicOrigin.Y + _currentPosition.Y);
                            _canvas.Children.Add(controlView);
                            
                            // Added after any equal entry was removed, so the list keeps one entry
                            // per control.
                            NewControls.Add(controlModel);
                        }
                    }
                }//if (!newPic.IsNew) conditional                
            }
        }
        #endregion

        #region Focus, scroll processing and events
        /// <summary>
        /// Focuses the control whose id is FocusedControlID. If that id is 0 or no longer in the
        /// list, it falls back to the first control and records its id. With an empty list nothing
        /// changes.
        /// </summary>
        public void SetNewFocus()
        {
            PelredexNBObject targetControl = null;
            if (FocusedControlID != 0)
                targetControl = NewControls.Find(obj => obj.ControlId == FocusedControlID);
            if (targetControl != null)
            {
                targetControl.SetFocus();
                _focusedControl = targetControl;
            }
            else
            {
                if (NewControls.Count > 0) //SelectFirstControl
                {
                    NewControls[0].SetFocus();
                    FocusedControlID = NewControls[0].ControlId;
                    _focusedControl = NewControls[0];
                }
            }
        }

        /// <summary>
        /// Lets the focused control choose the next control in the given direction and takes the
        /// result as the new focus. With no focused control yet, it sets initial focus instead.
        /// </summary>
        public void MoveFocus(FocusNavigationDirection direction)
        {
            if (_focusedControl != null)
            {
                _focusedControl = _focusedControl.MoveFocus(direction);
                FocusedControlID = _focusedControl.ControlId;
            }
            else
            {
                SetNewFocus();
            }
        }

        /// <summary>
        /// Drops each control from the list and the canvas. In control mode it then re-applies
        /// focus, so if the focused control was removed, focus goes to the first remaining one.
        /// </summary>
        private void RemoveControlList(List<PelredexNBObject> removeControls)
        {
            foreach (PelredexNBObject controlModel in removeControls)
            {
                NewControls.Remove(controlModel);
                _canvas.Children.Remove(controlModel.GetObject());
            }

            if (ControlMode)
            {
                SetNewFocus();
            }
        }

        /// <summary>
        /// Scrolls STEP pixels toward the picture's left. Once the offset comes within a third of a
        /// block of 0 (-133 with 400-pixel blocks) and earlier columns exist, the buffer slides one
        /// column left. BufferBaseX drops by one, the offset drops by a block width so the picture
        /// stays put, the rightmost column is discarded and the new left column is requested.
        /// </summary>
        public void MoveLeft()
        {
            // No horizontal scrolling when the picture fits in the two-block viewport width.
            if (PicSize.Width <= 2 * _blockWidth) return;
            _currentPosition = new PelredexPoint(_currentPosition.X + STEP, _currentPosition.Y);
            if (_currentPosition.X >= (-_blockWidth / 3) && BufferBaseX > 0)
            {
                BufferBaseX -= 1;
                _currentPosition = new PelredexPoint(_currentPosition.X - _blockWidth, _currentPosition.Y);

                for (int i = 0; i < 4; i++)
                {
                    // Column 3 leaves the buffer, so its elements come off the canvas before the
                    // array shifts right.
                    if (_blocks[3, i] != null) _canvas.Children.Remove(_blocks[3, i].GetBlock());
                }
                for (int i = 3; i > 0; i--)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        _blocks[i, j] = _blocks[i - 1, j];
                    }
                }
                for (int i = 0; i < 4; i++)
                {
                    _blocks[0, i] = null;
                }

                //Removing of PelredexControlModel
                List<PelredexNBObject> removeControls = new List<PelredexNBObject>();
                foreach (PelredexNBObject controlModel in NewControls)
                {
                    // Controls starting past the buffer's new right edge are dropped.
                    if (controlModel.Origin.Value.X > (BufferBaseX + 4) * _blockWidth + PicOrigin.X)
                    {
                        removeControls.Add(controlModel);
                    }
                }
                RemoveControlList(removeControls);

                // Rows to request: four, or fewer near the bottom of the picture. Five block rows
                // with base 3 gives 2.
                int countOfBlocksY = (BufferBaseY + 4 > _numberOfBlocksY) ? _numberOfBlocksY - BufferBaseY : 4;
                BlockEventArgs args = new BlockEventArgs();
                args.ZoomFactor = ZoomFactor;
                args.BufferBaseX = BufferBaseX;
                args.BufferBaseY = BufferBaseY;
                args.PicId = PicId;
                // Requests only the new left column, at picture block (BufferBaseX, BufferBaseY).
                args.BlockOrigin = new PelredexPoint(BufferBaseX, BufferBaseY);
                args.BlockSize = new PelredexSize(1, countOfBlocksY);
                _dispatcher.OnBlockRequest(this, args);
            }

            // At the first column the offset is capped at PicOrigin.X, so scrolling stops at the
            // picture's left edge.
            if (BufferBaseX == 0 && _currentPosition.X > PicOrigin.X)
                _currentPosition = new PelredexPoint(PicOrigin.X, _currentPosition.Y);

            UpdateCanvas();
        }

        /// <summary>
        /// Scrolls STEP pixels toward the right. The buffer slides right when the offset reaches
        /// -5/3 of a block (-666 with 400-pixel blocks) and does not yet hold the last four
        /// columns. Adding a block width leaves about -266, between both thresholds, so stepping
        /// back does not slide it again.
        /// </summary>
        public void MoveRight()
        {
            // No horizontal scrolling when the picture fits in the viewport width.
            if (PicSize.Width <= 2 * _blockWidth) return;
            //Calculating of position
            _currentPosition = new PelredexPoint(_currentPosition.X - STEP, _currentPosition.Y);            

            if (_currentPosition.X <= (-_blockWidth * 5 / 3) && BufferBaseX < _numberOfBlocksX - 4)
            {                
                BufferBaseX += 1;
                _currentPosition = new PelredexPoint(_currentPosition.X + _blockWidth, _currentPosition.Y);
                for (int i = 0; i < 4; i++)
                {
                    // Column 0 leaves the buffer, so its elements come off the canvas before the
                    // array shifts left.
                    if (_blocks[0, i] != null) _canvas.Children.Remove(_blocks[0, i].GetBlock());
                }
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        _blocks[i, j] = _blocks[i + 1, j];
                    }
                }
                for (int i = 0; i < 4; i++)
                {
                    _blocks[3, i] = null;
                }

                //Removing of PelredexControlModel
                List<PelredexNBObject> removeControls = new List<PelredexNBObject>();
                foreach (PelredexNBObject controlModel in NewControls)
                {
                    // Controls ending before the buffer's new left edge are dropped.
                    if (controlModel.Origin.Value.X + controlModel.Size.Width < BufferBaseX * _blockWidth + PicOrigin.X)
                    {
                        removeControls.Add(controlModel);
                    }
                }
                RemoveControlList(removeControls);

                int countOfBlocksY = (BufferBaseY + 4 > _numberOfBlocksY) ? _numberOfBlocksY - BufferBaseY : 4;
                BlockEventArgs args = new BlockEventArgs();
                args.ZoomFactor = ZoomFactor;
                args.BufferBaseX = BufferBaseX;
                args.BufferBaseY = BufferBaseY;
                args.PicId = PicId;
                // Requests the new rightmost buffer column, picture column BufferBaseX + 3.
                args.BlockOrigin = new PelredexPoint(BufferBaseX + 3, BufferBaseY);
                args.BlockSize = new PelredexSize(1, countOfBlocksY);
                _dispatcher.OnBlockRequest(this, args);

            }

            //Adjusting current position
            if (BufferBaseX + _bufferBlockWidth == _numberOfBlocksX && (BufferBaseX + 2) *
                _blockWidth - _currentPosition.X > PicSize.Width - PicOrigin.X)
            {
                // When the buffer holds the last column, the view stops at the picture's right
                // edge. The view's right edge is (BufferBaseX + 2) block widths minus the offset.
                // With width 1000, 400-pixel blocks and base 0, the offset stops at -200, showing
                // x 200 to 1000.
                double newX = PicOrigin.X - PicSize.Width + (BufferBaseX + 2) * _blockWidth;
                _currentPosition = new PelredexPoint(newX, _currentPosition.Y);
            }

            UpdateCanvas();
        }

        /// <summary>
        /// Vertical counterpart of MoveLeft. Scrolls STEP pixels up and slides the buffer one row
        /// up when the offset comes within a third of a block of 0 and earlier rows exist.
        /// </summary>
        public void MoveTop()
        {
            
            // No vertical scrolling when the picture fits in the two-block viewport height.
            if (PicSize.Height <= 2 * _blockHeight) return;
            _currentPosition = new PelredexPoint(_currentPosition.X, _currentPosition.Y + STEP);
            
            if (_currentPosition.Y >= (-_blockHeight / 3) && BufferBaseY > 0)
            {
                BufferBaseY -= 1;
                _currentPosition = new PelredexPoint(_currentPosition.X, _currentPosition.Y - _blockHeight);

                for (int i = 0; i < 4; i++)
                {
                    // Row 3 leaves the buffer, so its elements come off the canvas before the rows
                    // shift down.
                    if (_blocks[i, 3] != null) _canvas.Children.Remove(_blocks[i, 3].GetBlock());
                }
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 3; j > 0; j--)
                    {
                        _blocks[i, j] = _blocks[i, j - 1];
                    }
                }
                for (int i = 0; i < 4; i++)
                {
                    _blocks[i, 0] = null;
                }

                //Removing of PelredexControlModel
                List<PelredexNBObject> removeControls = new List<PelredexNBObject>();
                foreach (PelredexNBObject controlModel in NewControls)
                {
                    // Controls starting below the buffer's new bottom edge are dropped.
                    if (controlModel.Origin.Value.Y > (BufferBaseY + 4) * _blockHeight + PicOrigin.Y)
                    {
                        removeControls.Add(controlModel);
                    }
                }
                RemoveControlList(removeControls);

                // Columns to request: four, or fewer near the picture's right side.
                int countOfBlocksX = (BufferBaseX + 4 > _numberOfBlocksX) ? _numberOfBlocksX - BufferBaseX : 4;
                BlockEventArgs args = new BlockEventArgs();
                args.ZoomFactor = ZoomFactor;
                args.BufferBaseX = BufferBaseX;
                args.BufferBaseY = BufferBaseY;
                args.PicId = PicId;
                // Requests only the new top row.
                args.BlockOrigin = new PelredexPoint(BufferBaseX, BufferBaseY);
                args.BlockSize = new PelredexSize(countOfBlocksX, 1);
                _dispatcher.OnBlockRequest(this, args);
            }

            // At the first row the offset is capped at PicOrigin.Y, so scrolling stops at the
            // picture's top edge.
            if (BufferBaseY == 0 && _currentPosition.Y > PicOrigin.Y)
                _currentPosition = new PelredexPoint(_currentPosition.X, PicOrigin.Y);

            UpdateCanvas();
        }

        /// <summary>
        /// Vertical counterpart of MoveRight. Slides the buffer one row down at -5/3 of a block,
        /// while later rows remain outside the buffer.
        /// </summary>
        public void MoveBottom()
        {
            if (PicSize.Height <= 2 * _blockHeight) return;
            _currentPosition = new PelredexPoint(_currentPosition.X, _currentPosition.Y - STEP);
            
            if (_currentPosition.Y <= (-_blockHeight * 5 / 3) && BufferBaseY < _numberOfBlocksY - 4)
            {
                BufferBaseY += 1;
                _currentPosition = new PelredexPoint(_currentPosition.X, _currentPosition.Y + _blockHeight);
                for (int i = 0; i < 4; i++)
                {
                    // Row 0 leaves the buffer, so its elements come off the canvas before the rows
                    // shift up.
                    if (_blocks[i, 0] != null) _canvas.Children.Remove(_blocks[i, 0].GetBlock());
                }
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        _blocks[i, j] = _blocks[i, j + 1];
                    }
                }
                for (int i = 0; i < 4; i++)
                {
                    _blocks[i, 3] = null;
                }

                //Removing of PelredexControlModel
                List<PelredexNBObject> removeControls = new List<PelredexNBObject>();
                foreach (PelredexNBObject controlModel in NewControls)
                {
                    // Controls ending above the buffer's new top edge are dropped.
                    if (controlModel.Origin.Value.Y + controlModel.Size.Height < BufferBaseY * _blockHeight + PicOrigin.Y)
                    {
                        removeControls.Add(controlModel);
                    }
                }
                RemoveControlList(removeControls);

                int countOfBlocksX = (BufferBaseX + 4 > _numberOfBlocksX) ? _numberOfBlocksX - BufferBaseX : 4;
                BlockEventArgs args = new BlockEventArgs();
                args.ZoomFactor = ZoomFactor;
                args.BufferBaseX = BufferBaseX;
                args.BufferBaseY = BufferBaseY;
                args.PicId = PicId;
                // Requests the new bottom buffer row, picture row BufferBaseY + 3.
                args.BlockOrigin = new PelredexPoint(BufferBaseX, BufferBaseY + 3);
                args.BlockSize = new PelredexSize(countOfBlocksX, 1);
                _dispatcher.OnBlockRequest(this, args);
            }

            //Adjusting current position
            if (BufferBaseY + _bufferBlockHeight == _numberOfBlocksY && (BufferBaseY + 2) *
                _blockHeight - _currentPosition.Y > PicSize.Height - PicOrigin.Y)
            {
                // When the buffer holds the last row, the offset is set so the view's bottom edge
                // equals PicSize.Height - PicOrigin.Y.
                double newY = PicOrigin.Y - PicSize.Height + (BufferBaseY + 2) * _blockHeight;
                _currentPosition = new PelredexPoint(_currentPosition.X, newY);
            }

            UpdateCanvas();
        }

        /// <summary>
        /// Re-places every buffered block and control from the current base and offset. Unlike Draw
        /// it attaches nothing, so blocks created since the last Draw stay off the canvas until
        /// Draw runs again.
        /// </summary>
        private void UpdateCanvas()
        {
            //Update Blocks
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    if (_blocks[i, j] != null)
                    {
                        FrameworkElement grid = _blocks[i, j].GetBlock();
                        Canvas.SetLeft(grid, i * _blockWidth + _currentPosition.X);
                        Canvas.SetTop(grid, j * _blockHeight + _currentPosition.Y);
                    }
                }
            }

            //Update Controls
            foreach (PelredexNBObject controlModel in NewControls)
            {                
                Canvas.SetLeft(controlModel.GetObject(),
                    controlModel.Origin.Value.X - BufferBaseX * _blockWidth - PicOrigin.X + _currentPosition.X);
                Canvas.SetTop(controlModel.GetObject(),
                    controlModel.Origin.Value.Y - BufferBaseY * _blockHeight - PicOrigin.Y + _currentPosition.Y);
            }
        }

        /// <summary>
        /// Does nothing when no control holds focus.
        /// </summary>
        public void RemoveFocus()
        {
            if (_focusedControl != null)
            {
                _focusedControl.RemoveFocus();
            }
        }

        /// <summary>
        /// Passes Enter to the focused control; ignored when none is focused.
        /// </summary>
        public void EnterPress()
        {
            if (_focusedControl != null)
            {
                _focusedControl.Enter();
            }
        }

        /// <summary>
        /// A mouse capture on a control switches to control mode and moves focus to that control,
        /// first taking focus from the previous one. A capture on the control that already has
        /// focus changes nothing more.
        /// </summary>
        public void OnControlGotMouseCapture(object sender, PelredexControlEventArgs args)
        {
            ControlMode = true;
            if (_focusedControl != null)
            {
                if (_focusedControl == args.PelredexObject)
                {
                    return;
                }
                _focusedControl.RemoveFocus();

            }
            _focusedControl = args.PelredexObject;
            _focusedControl.SetFocus();
            FocusedControlID = _focusedControl.ControlId;
        }

        /// <summary>
        /// False when no control holds focus; otherwise the focused control's own answer.
        /// </summary>
        public bool IsEdited()
        {
            if (_focusedControl != null)
            {
                return _focusedControl.IsEdited();
            }
            return false;
        }

        #endregion

        #region Fields
        
        //Assotiated data        
        private IDispatcher _dispatcher;

        //Draw variables
        private PelredexBasicBlock[,] _blocks;
        /// <summary>
        /// Block columns covering the picture from PicOrigin, set once in Draw.
        /// </summary>
        private byte _numberOfBlocksX;
        private byte _numberOfBlocksY;
        /// <summary>
        /// Half the viewport width, set in Draw. Every block, scroll threshold and coordinate
        /// mapping is in these units.
        /// </summary>
        private UInt16 _blockWidth;
        private UInt16 _blockHeight;
        /// <summary>
        /// Built by the first Draw and reused; once it exists, later Draw calls skip setup.
        /// </summary>
        private Canvas _canvas;
        /// <summary>
        /// Buffer columns in use, the smaller of 4 and _numberOfBlocksX. MoveRight compares against
        /// it to detect the picture's last column.
        /// </summary>
        private int _bufferBlockWidth;
        private int _bufferBlockHeight;
        /// <summary>
        /// Canvas position of buffer cell [0,0]. Each scroll step changes it by STEP, and each
        /// buffer slide changes it by one block.
        /// </summary>
        private PelredexPoint _currentPosition = new PelredexPoint(0, 0);
        /// <summary>
        /// Set by SetNewFocus, MoveFocus and mouse capture; read by the focus, Enter and edit
        /// queries.
        /// </summary>
        private PelredexNBObject _focusedControl;
        #endregion
    }
}
