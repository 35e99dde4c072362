/*
 * Turns a little-endian binary stream into a queue of command objects. Any trailing partial
 * command is kept between calls so that the next chunk can complete it. ProcessData splits the
 * buffer into top-level records, each starting with a 3-byte length that counts the whole record
 * including its 4-byte header, followed by a 1-byte code. It hands each body to a per-code reader,
 * and those readers walk nested child records with the same header layout. All readers share
 * currentData and one advancing currentPointer, and every read is checked against the end offset
 * of the enclosing record. Callers feed chunks through ProcessData and then drain results with
 * HasData and GetCommand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Pelredex.GraphicsModel;
using ObdeNix.Data;
using ObdeNix.PelredexFunctions;
using ObdeNix.PelredexObjects;
using ObdeNix.PelredexObjects.Basic;
using ObdeNix.PelredexObjects.NativeBasic;

namespace ObdeNix
{
    /// <summary>
    /// Parses a byte stream and convert it to PelredexCommand objects
    /// </summary>
    class PelredexParser
    {
        /// <summary>
        /// A maximum command size
        /// 256k
        /// </summary>
        const int MaxCommandSize = 262144;

        /// <summary>
        /// The data buffer
        /// </summary>
        byte[] currentData = null;
        /// <summary>
        /// A position of reading in the buffer
        /// </summary>
        uint currentPointer = 0;

        /// <summary>
        /// List of coomands
        /// </summary>
        Queue<PelredexCommand> commands = new Queue<PelredexCommand>();

        /// <summary>
        /// Parce UI mode (native or basic)
        /// </summary>
        public PelredexUIMode UIMode { get; set; } 

        /// <summary>
        /// A variable for storing UI color scheme 
        /// </summary>
        private PelredexUIColorScheme _currentColorScheme;

        /// <summary>
        /// Returns UI color scheme
        /// </summary>
        public PelredexUIColorScheme ColorScheme { get; set; }

        /// <summary>
        /// A UI dispatcher
        /// It allows running threads for content loading and sequential update of UI
        /// </summary>
        public IDispatcher Dispatcher { get; set; }

        /// <summary>
        /// List of requested images
        /// </summary>
        public HashSet<uint> RequestedImages
        {
            get; private set;
        }

        /// <summary>
        /// A default constructor
        /// </summary>
        public PelredexParser()
        {
            // The set is created once here. ProcessData clears it at the start of each call and
            // GetPen adds to it, so it holds the image ids referenced by image brushes parsed
            // during the most recent ProcessData call.
            RequestedImages = new HashSet<uint>();
        }

        #region Utils
        /// <summary>
        /// Concatenate two byte blocks into one block
        /// </summary>
        /// <param name="data1"></param>
        /// <param name="data2"></param>
        /// <returns></returns>
        static byte[] Concatenate(byte[] data1, int offset1, int count1, byte[] data2, int offset2, int count2)
        {
            // Allocates a fresh array of count1 + count2 bytes, so the result never shares storage
            // with either input; ProcessData calls it with count2 = 0 just to take a trimmed copy
            // of the first chunk.
            byte[] data = new byte[count1 + count2];
            Array.Copy(data1, offset1, data, 0, count1);
            Array.Copy(data2, offset2, data, count1, count2);
            return data;
        }
        #endregion

        /// <summary>
        /// Clears all
        /// </summary>
        public void Clear()
        {
            // Drops any partial command held from earlier chunks along with all queued but unread
            // commands; RequestedImages is left as it is.
            currentData = null;
            currentPointer = 0;
            commands.Clear();
        }

        /// <summary>
        /// Processes incoming data chunk
        /// </summary>
        /// <param name="data">incoming data</param>
        public bool ProcessData(byte[] data, int size)
        {
            if (currentData == null)
            {
                // Only the "size" valid bytes are kept, so that currentData.Length is the valid
                // count the concatenation below takes for a command left pending.
                currentData = Concatenate(data, 0, size, data, 0, 0);
            }
            else
            {
                // Unread bytes from currentPointer onward, which are a command left incomplete by
                // the previous call, are placed in front of the new chunk, and size becomes the
                // total byte count to parse. Example: 5 leftover bytes plus a 20-byte chunk give a
                // 25-byte buffer and size 25.
                currentData = Concatenate(currentData, (int)currentPointer, currentData.Length - (int)currentPointer,
                                          data, 0, size);
                size = currentData.Length;
            }
            // Parsing always restarts at offset 0 of the rebuilt buffer.
            currentPointer = 0;
            // From here on, ids gathered from image brushes refer only to records parsed in this
            // call.
            RequestedImages.Clear();

            // Command must be at least 4 bytes
            while (currentData != null && (size >= 4))
            {
                // size is the count of unparsed bytes from currentPointer to the end of the
                // buffer. Get24 reads the 3-byte length and moves currentPointer past it; the
                // bound passed is exactly large enough for that read.
                uint length = Get24(currentPointer + 3);
                // Records longer than 262144 bytes end parsing: the whole buffer is discarded,
                // including bytes not yet parsed, and false is returned while the queue keeps
                // whatever was already enqueued.
                if (length > MaxCommandSize) // 256Kb command
                {
                    currentData = null;
                    Console.WriteLine("Too long command");
                    return false;
                }
                // The length counts its own 4-byte header, so any value below 4 cannot describe a
                // record.
                if (length < 4)
                {
                    currentData = null;
                    Console.WriteLine("Too short command");
                    return false;
                }
                // The record is not all here yet. Stepping back over the 3 length bytes leaves
                // currentPointer at the record start, which the next call uses as the start of its
                // carried-over bytes. Example: size 4 with length 12 rewinds and waits for 8 more
                // bytes.
                if (size < length)
                {
                    currentPointer -= 3;
                    break;
                }
                // The code byte follows the length; after this read currentPointer sits at the
                // first body byte.
                PelredexCode code = (PelredexCode)Get8(currentPointer + 1);
                // Exclusive end offset of this record: the header start plus the length. Example:
                // a record at offset 0 with length 20 has its body read from offset 4 and
                // maxPointer 20.
                uint maxPointer = currentPointer - 4 + length;
                try
                {
                    PelredexCommand cmd;
                    // Each reader starts with currentPointer at the body and may read only up to
                    // maxPointer; the readers throw when a read would cross it.
                    switch (code)
                    {
                        case PelredexCode.KCmdLogin:
                            cmd = SetFieldsForKCmdLogin(maxPointer);
                            break;

                        case PelredexCode.KCmdPic:
                            cmd = SetFieldsForKCmdPic(maxPointer);
                            break;

                        case PelredexCode.KCmdFunc:
                            cmd = SetFieldsForKCmdFunc(maxPointer);
                            break;

                        case PelredexCode.KCmdPing:
                            cmd = SetFieldsForKCmdPing(maxPointer);
                            break;

                        default:
                            cmd = null;
                            break;
                    }
                    // An unrecognized top-level code enqueues null, so GetCommand can hand back
                    // null.
                    commands.Enqueue(cmd);
                }
                catch (Exception ex)
                {
                    // A reader that throws leaves no command for this record; the error is written
                    // to the console and raised as a LogWrite event.
                    Console.WriteLine(ex);
                    GlobalEvents.FireEvent("LogWrite", new StringEventArgs { Value = ex.ToString() });
                }
                finally
                {
                    // This runs on success and failure alike, so size always shrinks by the record
                    // length. When the record used the last bytes exactly, the buffer is dropped
                    // and the loop ends. Example: size 30 and length 10 leave size 20.
                    if (size > length)
                    {
                        size -= (int)length;
                    }
                    else
                    {
                        currentData = null;
                    }
                }
            }
            // This also counts commands queued by earlier calls and still unread, not only those
            // from this chunk.
            return (commands.Count > 0);
        }

        /// <summary>
        /// Returns true if there are some unread commands
        /// </summary>
        /// <returns>true if there are some unread commands</returns>
        public bool HasData()
        {
            return (commands.Count > 0);
        }

        /// <summary>
        /// Returns a next command from the queue and removes it from the queue
        /// </summary>
        /// <returns>a next command</returns>
        public PelredexCommand GetCommand()
        {
            // Queue.Dequeue throws InvalidOperationException when the queue is empty, so check
            // HasData first; a dequeued entry may be null for an unrecognized top-level code.
            return commands.Dequeue();
        }

        #region Set Fields
        /// <summary>
        /// Sets a special fields for a KCmdPing command
        /// and loads all data from buffer 
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        private PelredexCommand SetFieldsForKCmdPing(uint maxPointer)
        {
            // The ping body is copied as raw bytes from the current read position to the record
            // end; no fields are decoded.
            PelredexCommand cmd = new PelredexCommand(PelredexCode.KCmdPing);
            byte[] data = new byte[maxPointer - currentPointer];
            System.Buffer.BlockCopy(currentData, (int)currentPointer, data, 0, data.Length);
            cmd.AddField("Data", data);
            return cmd;
        }

        /// <summary>
        /// Sets a special fields for a KCmdLogin command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        private PelredexCommand SetFieldsForKCmdLogin(uint maxPointer)
        {
            // The body is a 32-bit client id and a 32-bit connection id, then a run of nested
            // records, each read within its own bound. Records other than a login response or a
            // directory are skipped whole by moving to their bound.
            PelredexCommand cmd = new PelredexCommand(PelredexCode.KCmdLogin);
            cmd.AddField("Client ID", Get32(maxPointer));
            cmd.AddField("Connection Id", Get32(maxPointer));

            while (maxPointer > currentPointer)
            {
                uint cmdLength = Get24(maxPointer);
                PelredexCode childCode = (PelredexCode)Get8(maxPointer);

                // Length of command in buffer is greater at 4 bytes then when created
                uint maxPnt = GetChildBound(cmdLength, maxPointer);

                switch (childCode)
                {
                    case PelredexCode.KCmdLoginResponse:
                        cmd.AddChild(SetFieldsForKCmdLoginResponse(maxPnt));
                        break;

                    case PelredexCode.KCmdDirectory:
                        cmd.AddChild(SetFieldsForKCmdDirectory(maxPnt));
                        break;
                }
                // Moving to the child bound is what skips unrecognized child records.
                currentPointer = maxPnt;
            }
            if (currentPointer != maxPointer)
            {
                throw new Exception("Login");
            }
            Console.WriteLine("Parser: Login");
            return cmd;
        }

        /// <summary>
        /// Sets a special fields for a KCmdLoginResponse command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        private PelredexCommand SetFieldsForKCmdLoginResponse(uint maxPointer)
        {
            PelredexCommand cmd = new PelredexCommand(PelredexCode.KCmdLoginResponse);
            // The login response body is a single byte; any extra byte makes the check below
            // throw.
            cmd.AddField("Code", Get8(maxPointer));
            if (currentPointer != maxPointer)
            {
                throw new Exception("LoginResponse");
            }
            Console.WriteLine("Parser: Login response");
            return cmd;
        }

        /// <summary>
        /// Sets a special fields for a KCmdDirectory command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        private PelredexCommand SetFieldsForKCmdDirectory(uint maxPointer)
        {
            PelredexCommand cmd = new PelredexCommand(PelredexCode.KCmdDirectory);

            // Layout: a 32-bit version and a 16-bit channel count, then for each channel a 16-bit
            // service id, a 32-bit IP value and a length-prefixed UTF-16 string.
            cmd.AddField("Version", Get32(maxPointer));

            int count = Get16(maxPointer);

            // A count of 0 yields an empty array.
            PelredexChannel[] channels = new PelredexChannel[count];
            for (int i = 0; i < count; i++)
            {
                PelredexChannel channel = new PelredexChannel();
                channel.ServiceId = Get16(maxPointer);
                channel.Ip = Get32(maxPointer);
                channel.ServiceDescription = GetString(maxPointer);
                channels[i] = channel;
            }
            cmd.AddField("Channel List", channels);

            if (currentPointer != maxPointer)
            {
                throw new Exception("Directory");
            }
            Console.WriteLine("Parser: Directory");
            return cmd;
        }

        /// <summary>
        /// Sets a special fields for a KCmdPic command
        /// or create special PelredexCommand for the native UI
        /// or create PelredexBPicDescriptor for the basic UI 
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        private PelredexCommand SetFieldsForKCmdPic(uint maxPointer)
        {
            
            // Only NativeBasic builds the generic command tree; every other UIMode value takes the
            // basic-descriptor path below.
            if (UIMode == PelredexUIMode.NativeBasic)
            {
                // Native UI
                PelredexCommand cmd = new PelredexCommand(PelredexCode.KCmdPic);
                // Native header: 32-bit client id, 32-bit connection id, 24-bit picture id, 8-bit
                // zoom and 16-bit buffer base, 14 bytes in all.
                cmd.AddField("Client ID", Get32(maxPointer));
                cmd.AddField("Connection ID", Get32(maxPointer));
                cmd.AddField("Pic ID", Get24(maxPointer));
                cmd.AddField("Zoom Factor", Get8(maxPointer));
                cmd.AddField("Buff Base", Get16(maxPointer));

                while (maxPointer > currentPointer)
                {
                    uint cmdLength = Get24(maxPointer);
                    PelredexCode childCode = (PelredexCode)Get8(maxPointer);

                    // Length of command in buffer is greater at 4 bytes then when created
                    uint maxPnt = GetChildBound(cmdLength, maxPointer);

                    switch (childCode)
                    {
                        // Update records are recognized but nothing is read from them; the
                        // reassignment after the switch skips their body, as it does for unlisted
                        // codes.
                        case PelredexCode.KCmdUpdate:
                            break;

                        case PelredexCode.KCmdSessionData:
                            cmd.AddChild(SetFieldsForKCmdSessionData(maxPnt));
                            break;

                        case PelredexCode.KCmdScreen:
                            cmd.AddChild(SetFieldsForKCmdScreen(maxPnt));
                            break;

                        case PelredexCode.KCmdImages:
                            cmd.AddChild(SetFieldsForKCmdImages(maxPnt));
                            break;
                    }
                    currentPointer = maxPnt;
                }
                if (currentPointer != maxPointer)
                {
                    throw new Exception("Pic");
                }
                Console.WriteLine("Parser: Pic");
                return cmd;
            }
            else
            {
                // Basic mode
                _currentColorScheme = ColorScheme;
                // _currentColorScheme has just been reset to the parser-wide ColorScheme, so
                // controls built inside this picture do not inherit a scheme set by an earlier
                // screen.
                PelredexBPicDescriptor pic = new PelredexBPicDescriptor(Dispatcher);
                pic.AddField("Client ID", Get32(maxPointer));
                pic.AddField("Connection ID", Get32(maxPointer));
                pic.PicId = Get24(maxPointer);
                pic.ZoomFactor = Get8(maxPointer);
                // The basic header reads the buffer base as two single bytes, X then Y, where the
                // native header reads one 16-bit value; both headers are 14 bytes.
                pic.BufferBaseX = Get8(maxPointer);
                pic.BufferBaseY = Get8(maxPointer);

                while (maxPointer > currentPointer)
                {
                    uint cmdLength = Get24(maxPointer);
                    PelredexCode childCode = (PelredexCode)Get8(maxPointer);

                    // Length of command in buffer is greater at 4 bytes then when created
                    uint maxPnt = GetChildBound(cmdLength, maxPointer);

                    // Most children write into the descriptor itself; only session data is added
                    // as a child record.
                    switch (childCode)
                    {
                        case PelredexCode.KCmdSessionData:
                            pic.AddChild(SetFieldsForKCmdSessionData(maxPnt));
                            break;

                        case PelredexCode.KCmdNewPic:
                            SetFieldsForKCmdNewPic(maxPnt, pic);
                            break;

                        case PelredexCode.KCmdBlock:
                            SetFieldsForKCmdBlock(maxPnt, pic);
                            break;

                        case PelredexCode.KCmdCanvasFlags:
                            SetFieldsForKCmdCanvasFlags(maxPnt, pic);
                            break;

                        case PelredexCode.KCmdScroll:
                            SetFieldsForKCmdScroll(maxPnt, pic);
                            break;

                        case PelredexCode.KCmdFragments:
                            SetFieldsForKCmdFragments(maxPnt, pic);
                            break;

                        case PelredexCode.KCmdTextFragments:
                            SetFieldsForKCmdTextFragments(maxPnt, pic);
                            break;

                        case PelredexCode.KCmdControls:
                            SetFieldsForKCmdControls(maxPnt, pic);
                            break;

                        case PelredexCode.KCmdWallPaper:
                            pic.WallPaper = SetFieldsForKCmdWallPaper(maxPnt);
                            break;

                        case PelredexCode.KCmdImages:
                            pic.ImageCache = SetFieldsForKCmdImages(maxPnt);
                            break;
                    }
                    // Moving to the child bound skips any child code not listed above.
                    currentPointer = maxPnt;
                }
                return pic;
            }
        }

        /// <summary>
        /// Sets a special fields for a KCmdImages command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        private PelredexImages SetFieldsForKCmdImages(uint maxPointer)
        {
            // Each entry is a 32-bit id, a cacheable byte where nonzero means true, and an
            // embedded image. C# evaluates constructor arguments left to right, which keeps these
            // reads in stream order.
            ushort count = Get16(maxPointer);
            PelredexImages images = new PelredexImages();
            for (int i = 0; i < count; i++)
            {
                PelredexImageDescr image = new PelredexImageDescr(Get32(maxPointer), Get8(maxPointer) != 0, GetImage(maxPointer));
                // Cacheable and non-cacheable images are stored through different methods of the
                // collection.
                if (image.Cacheable)
                {
                    images.AddCacheable(image);
                }
                else
                {
                    images.Add(image);
                }
            }
            if (currentPointer != maxPointer)
            {
                throw new Exception("Images");
            }
            Console.WriteLine("Parser: Images");
            return images;
        }

        /// <summary>
        /// Sets a special fields for a KCmdNewPic command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        /// <param name="pic">an image descriptor</param>
        private void SetFieldsForKCmdNewPic(uint maxPointer, PelredexBPicDescriptor pic)
        {
            // The origin's two 16-bit values are reinterpreted as signed, so 0xFFFF becomes -1.
            // The size and initial position stay unsigned, and the record is 12 bytes in all.
            pic.IsNew = true;
            pic.PicOrigin = new PelredexPoint((short)Get16(maxPointer), (short)Get16(maxPointer));
            pic.PicSize = new PelredexSize(Get16(maxPointer), Get16(maxPointer));
            pic.InitialPosition = new PelredexPoint(Get16(maxPointer), Get16(maxPointer));

            if (currentPointer != maxPointer)
            {
                throw new Exception("New Pic");
            }
        }

        /// <summary>
        /// Sets a special fields for a KCmdBlock command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        /// <param name="pic">an image descriptor</param>
        private void SetFieldsForKCmdBlock(uint maxPointer, PelredexBPicDescriptor pic)
        {
            // The block is origin x, y and size width, height, four 16-bit values and exactly 8
            // bytes.
            pic.OriginOfBlock = new PelredexPoint(Get16(maxPointer), Get16(maxPointer));
            pic.SizeOfBlock = new PelredexSize(Get16(maxPointer), Get16(maxPointer));

            if (currentPointer != maxPointer)
            {
                throw new Exception("Block");
            }
        }

        /// <summary>
        /// Sets a special fields for a KCmdCanvasFlags command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        /// <param name="pic">an image descriptor</param>
        private void SetFieldsForKCmdCanvasFlags(uint maxPointer, PelredexBPicDescriptor pic)
        {
            // A 16-bit count of tag entries follows, each a tag byte then a value whose width
            // depends on the tag. Control mode and input mode take one byte and the focused
            // control id takes two. A tag not listed reads no value.
            ushort count = Get16(maxPointer);
            for (int i = 0; i < count; i++)
            {
                PelredexTags tag = (PelredexTags)Get8(maxPointer);
                switch (tag)
                {
                    case PelredexTags.ControlMode:
                        pic.ControlMode = Get8(maxPointer) != 0;
                        break;
                    case PelredexTags.FocusedControlID:
                        pic.FocusedControlID = Get16(maxPointer);
                        break;
                    case PelredexTags.InputMode:
                        pic.InputMode = (PelredexInputMode)Get8(maxPointer);
                        break;
                }
            }
            if (currentPointer != maxPointer)
            {
                throw new Exception("Canvas Flags");
            }
        }


        /// <summary>
        /// Sets a special fields for a KCmdScroll command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        /// <param name="pic">an image descriptor</param>
        private void SetFieldsForKCmdScroll(uint maxPointer, PelredexBPicDescriptor pic)
        {
            // Scroll is a direction byte followed by a 16-bit position, 3 bytes in all.
            pic.ScrollDirection = (PelredexDirection)Get8(maxPointer);
            pic.ScrollPosition = Get16(maxPointer);
            if (currentPointer != maxPointer)
            {
                throw new Exception("Scroll");
            }
        }

        /// <summary>
        /// Sets a special fields for a KCmdFragments command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        /// <param name="pic">an image descriptor</param>
        private void SetFieldsForKCmdFragments(uint maxPointer, PelredexBPicDescriptor pic)
        {
            // Fragments and text fragments share one layout, read by GetFragments, which also
            // checks the bound.
            pic.Fragments = GetFragments(maxPointer);
        }

        /// <summary>
        /// Sets a special fields for a KCmdTextFragments command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        /// <param name="pic">an image descriptor</param>
        private void SetFieldsForKCmdTextFragments(uint maxPointer, PelredexBPicDescriptor pic)
        {
            pic.TextFragments = GetFragments(maxPointer);
        }

        /// <summary>
        /// Sets a special fields for a KCmdControls command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        /// <param name="pic">an image descriptor</param>
        private void SetFieldsForKCmdControls(uint maxPointer, PelredexBPicDescriptor pic)
        {
            // The body is a run of nested records. For new and remove lists, a 16-bit count is
            // read inside the list record's bound. That many control records are then read in
            // sequence against the bound of the whole controls record, each by its own reader,
            // which leaves currentPointer at that control's end.
            while (maxPointer > currentPointer)
            {
                List<PelredexNBObject> controls;
                int cnt;

                uint cmdLength = Get24(maxPointer);
                PelredexCode childCode = (PelredexCode)Get8(maxPointer);

                // Length of command in buffer is greater at 4 bytes then when created
                uint maxPnt = GetChildBound(cmdLength, maxPointer);

                switch (childCode)
                {
                    case PelredexCode.KCmdNewControls:
                        cnt = SetFieldsForKCmdNewControls(maxPnt, pic);
                        // Capacity is preset from the count; control codes not listed add nothing
                        // to the list.
                        controls = new List<PelredexNBObject>(cnt);
                        for (int i = 0; i < cnt; i++)
                        {
                            PelredexCode code;
                            cmdLength = Get24(maxPointer);
                            code = (PelredexCode)Get8(maxPointer);
                            maxPnt = GetChildBound(cmdLength, maxPointer);
                            switch (code)
                            {
                                case PelredexCode.KCmdButton:
                                    controls.Add(SetFieldsForKCmdButton(maxPnt));
                                    break;
                                case PelredexCode.KCmdSelectable:
                                    controls.Add(SetFieldsForKCmdSelectable(maxPnt));
                                    break;
                                case PelredexCode.KCmdTextField:
                                    controls.Add(SetFieldsForKCmdTextField(maxPnt));
                                    break;
                                case PelredexCode.KCmdList:
                                    controls.Add(SetFieldsForKCmdList(maxPnt));
                                    break;
                                case PelredexCode.KCmdDropBox:
                                    controls.Add(SetFieldsForKCmdDropBox(maxPnt));
                                    break;
                                case PelredexCode.KCmdCheckBox:
                                    controls.Add(SetFieldsForKCmdCheckBox(maxPnt));
                                    break;
                                case PelredexCode.KCmdImageButton:
                                    controls.Add(SetFieldsForKCmdImageButton(maxPnt));
                                    break;

                            }
                        }
                        pic.NewControls = controls;

                        // Controls added to a basic-mode picture are flagged as basic; the removal
                        // list below is not.
                        foreach (PelredexNBObject obj in pic.NewControls)
                        {
                            obj.BasicMode = true;
                        }
                        break;

                    case PelredexCode.KCmdRemoveControls:
                        // Removal entries use the same control record layout as additions.
                        cnt = SetFieldsForKCmdRemoveControls(maxPnt, pic);
                        controls = new List<PelredexNBObject>(cnt);
                        for (int i = 0; i < cnt; i++)
                        {
                            PelredexCode code;
                            cmdLength = Get24(maxPointer);
                            code = (PelredexCode)Get8(maxPointer);
                            maxPnt = GetChildBound(cmdLength, maxPointer);
                            switch (code)
                            {
                                case PelredexCode.KCmdButton:
                                    controls.Add(SetFieldsForKCmdButton(maxPnt));
                                    break;
                                case PelredexCode.KCmdSelectable:
                                    controls.Add(SetFieldsForKCmdSelectable(maxPnt));
                                    break;
                                case PelredexCode.KCmdTextField:
                                    controls.Add(SetFieldsForKCmdTextField(maxPnt));
                                    break;
                                case PelredexCode.KCmdList:
                                    controls.Add(SetFieldsForKCmdList(maxPnt));
                                    break;
                                case PelredexCode.KCmdDropBox:
                                    controls.Add(SetFieldsForKCmdDropBox(maxPnt));
                                    break;
                                case PelredexCode.KCmdCheckBox:
                                    controls.Add(SetFieldsForKCmdCheckBox(maxPnt));
                                    break;
                                case PelredexCode.KCmdImageButton:
                                    controls.Add(SetFieldsForKCmdImageButton(maxPnt));
                                    break;

                            }
                        }
                        pic.RemoveControls = controls;
                        break;

                }
            }
            if (currentPointer != maxPointer)
            {
                throw new Exception("Controls");
            }
        }

        /// <summary>
        /// Sets a special fields for a KCmdNewControls command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        /// <param name="pic">an image descriptor</param>
        private ushort SetFieldsForKCmdNewControls(uint maxPointer, PelredexBPicDescriptor pic)
        {
            // The descriptor argument is not used; only the 16-bit count of following control
            // records is read.
            return GetListOfControls(maxPointer);
        }

        /// <summary>
        /// Sets a special fields for a KCmdRemoveControls command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        /// <param name="pic">an image descriptor</param>
        private ushort SetFieldsForKCmdRemoveControls(uint maxPointer, PelredexBPicDescriptor pic)
        {
            // Same as for new controls: only the 16-bit count is read.
            return GetListOfControls(maxPointer);
        }

        /// <summary>
        /// AN auxiliary function for retrieving list of controls
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        /// <returns>number of commands in the list</returns>
        private ushort GetListOfControls(uint maxPointer)
        {
            // A plain 16-bit little-endian count.
            return Get16(maxPointer);
        }

        /// <summary>
        /// Sets a special fields for a KCmdSessionData command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        private PelredexCommand SetFieldsForKCmdSessionData(uint maxPointer)
        {
            // Session data is kept undecoded: every byte up to the bound is wrapped in a RawData
            // over the shared buffer at the current offset. With an empty body no field is added,
            // and the pointer is already at the bound.
            PelredexCommand cmd = new PelredexCommand(PelredexCode.KCmdSessionData);
            uint count = maxPointer - currentPointer;
            if (count > 0)
            {
                RawData raw = new RawData(currentData, currentPointer, count);
                currentPointer = maxPointer;
                cmd.AddField("Session data", raw);
            }
            Console.WriteLine("Parser: Session data");
            return cmd;
        }

        /// <summary>
        /// Sets a special fields for a KCmdScreen command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        private PelredexNBScreen SetFieldsForKCmdScreen(uint maxPointer)
        {
            // Reads the common object fields first, then 16-bit screen flags whose set bits, from
            // 0x8000 downward, say which optional values follow and in what order.
            PelredexNBScreen screen = new PelredexNBScreen(Dispatcher);

            AddFieldsForNBObject(screen, maxPointer);

            ushort flags = Get16(maxPointer);
            screen.SpecificFlags = flags;

            // 0x8000, 0x4000 and 0x0400 are pure switches with no data; 0x2000, 0x1000, 0x0800 and
            // 0x0200 each pull data from the stream.
            if ((flags & 0x8000) != 0)
            {
                screen.ControlMode = true;
            }
            if ((flags & 0x4000) != 0)
            {
                screen.HasVirtualKeyboard = true;
            }

            if ((flags & 0x2000) != 0)
            {
                screen.InputMode = (PelredexInputMode)Get8(maxPointer);
            }
            if ((flags & 0x1000) != 0)
            {
                screen.FocusedControlID = Get16(maxPointer);
            }
            // 0x0800 means a nested record with its own 4-byte header follows. It is parsed only
            // when its code is a wallpaper; otherwise its body is skipped by jumping to its bound.
            if ((flags & 0x0800) != 0)
            {
                uint length = Get24(maxPointer);
                PelredexCode childCode = (PelredexCode)Get8(maxPointer);
                uint wallPaperPointer = GetChildBound(length, maxPointer);
                if (childCode == PelredexCode.KCmdWallPaper)
                {
                    screen.WallPaper = SetFieldsForKCmdWallPaper(wallPaperPointer);
                }
                else
                {
                    currentPointer = wallPaperPointer;
                }
            }
            if ((flags & 0x0400) != 0)
            {
                screen.DeviceRotation = true;
            }
            // Without 0x0200 the scheme is None, which below falls back to the parser-wide
            // ColorScheme.
            if ((flags & 0x0200) != 0)
            {
                screen.UIColorScheme = (PelredexUIColorScheme)Get8(maxPointer);
            }
            else
            {
                screen.UIColorScheme = PelredexUIColorScheme.None;
            }
            // This must run before AddChildrenForNBObjects, because text labels, buttons, text
            // fields, lists, drop boxes, check boxes and selectables capture _currentColorScheme
            // in their constructors as they are parsed.
            if (screen.UIColorScheme == PelredexUIColorScheme.None)
            {
                _currentColorScheme = ColorScheme;
            }
            else
            {
                _currentColorScheme = screen.UIColorScheme;
            }
            // Whatever remains up to the bound is the screen's child tree.
            AddChildrenForNBObjects(screen, maxPointer);

            Console.WriteLine("Parser: Screen");
            return screen;
        }

        /// <summary>
        /// Sets a special fields for a KCmdLinearLayout command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        private PelredexNBLinearLayout SetFieldsForKCmdLinearLayout(uint maxPointer)
        {
            // Specific flag 0x8000 adds an orientation byte; no other bit carries data here.
            PelredexNBLinearLayout layout = new PelredexNBLinearLayout();

            AddFieldsForNBObject(layout, maxPointer);

            ushort flags = Get16(maxPointer);
            layout.SpecificFlags = flags;
            if ((flags & 0x8000) != 0)
            {
                layout.Orientation = (PelredexOrientation)Get8(maxPointer);
            }

            AddChildrenForNBObjects(layout, maxPointer);
            Console.WriteLine("Parser: Linear layout");
            return layout;
        }

        /// <summary>
        /// Sets a special fields for a KCmdGrid command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        private PelredexNBGrid SetFieldsForKCmdGrid(uint maxPointer)
        {
            // 0x8000 adds a column-count byte and 0x4000 a row-count byte, read in that order.
            PelredexNBGrid grid = new PelredexNBGrid();

            AddFieldsForNBObject(grid, maxPointer);

            ushort flags = Get16(maxPointer);
            grid.SpecificFlags = flags;
            if ((flags & 0x8000) != 0)
            {
                grid.NumberOfColumns = Get8(maxPointer);
            }
            if ((flags & 0x4000) != 0)
            {
                grid.NumberOfRows = Get8(maxPointer);
            }

            AddChildrenForNBObjects(grid, maxPointer);
            Console.WriteLine("Parser: Grid");
            return grid;
        }

        /// <summary>
        /// Sets a special fields for a KCmdAbsoluteLayout command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        private PelredexNBAbsoluteLayout SetFieldsForKCmdAbsolute(uint maxPointer)
        {
            // An absolute layout keeps its specific flags but reads no extra values before its
            // children.
            PelredexNBAbsoluteLayout layout = new PelredexNBAbsoluteLayout();

            AddFieldsForNBObject(layout, maxPointer);

            ushort flags = Get16(maxPointer);
            layout.SpecificFlags = flags;

            AddChildrenForNBObjects(layout, maxPointer);
            Console.WriteLine("Parser: Grid");
            return layout;
        }

        /// <summary>
        /// Sets a special fields for a KCmdSelectable command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        private PelredexNBSelectable SetFieldsForKCmdSelectable(uint maxPointer)
        {
            // The colour scheme in effect is fixed into the control when it is created, before any
            // of its fields are read.
            PelredexNBSelectable selectable = new PelredexNBSelectable(_currentColorScheme);

            AddFieldsForNBObject(selectable, maxPointer);

            ushort flags = Get16(maxPointer);
            selectable.SpecificFlags = flags;

            AddChildrenForNBObjects(selectable, maxPointer);
            Console.WriteLine("Parser: Selectable");
            return selectable;
        }

        /// <summary>
        /// Sets a special fields for a KCmdCell command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        private PelredexNBCell SetFieldsForKCmdCell(uint maxPointer)
        {
            // A cell is the common fields, specific flags with no data, then children up to the
            // bound.
            PelredexNBCell cell = new PelredexNBCell();

            AddFieldsForNBObject(cell, maxPointer);

            ushort flags = Get16(maxPointer);
            cell.SpecificFlags = flags;

            AddChildrenForNBObjects(cell, maxPointer);
            return cell;
        }

        /// <summary>
        /// Sets a special fields for a KCmdTextLabel command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        private PelredexNBTextLabel SetFieldsForKCmdTextLabel(uint maxPointer)
        {
            // Optional values follow in flag order: 0x8000 pen, 0x2000 alignment, 0x1000 font
            // family, 0x0800 font size, 0x0400 font style (one byte each except the pen), then
            // 0x0200 text. 0x4000 reads nothing, 0x0100 only sets SingleLine, and a label has no
            // children.
            PelredexNBTextLabel label = new PelredexNBTextLabel(_currentColorScheme);

            AddFieldsForNBObject(label, maxPointer);

            ushort flags = Get16(maxPointer);
            label.SpecificFlags = flags;

            if ((flags & 0x8000) != 0)
            {
                label.ForegroundColor = GetPen(maxPointer);
            }
            if ((flags & 0x2000) != 0)
            {
                label.TextAlign = (PelredexTextAlign)Get8(maxPointer);
            }
            if ((flags & 0x1000) != 0)
            {
                label.FontFamily = (PelredexFontFamily)Get8(maxPointer);
            }
            if ((flags & 0x0800) != 0)
            {
                label.FontSize = Get8(maxPointer);
            }
            if ((flags & 0x0400) != 0)
            {
                label.FontStyle = (PelredexFontStyle)Get8(maxPointer);
            }
            if ((flags & 0x0200) != 0)
            {
                label.Text = GetString(maxPointer);
            }
            label.SingleLine = ((flags & 0x0100) != 0);
            if (currentPointer != maxPointer)
            {
                throw new Exception("Text Label");
            }
            Console.WriteLine("Parser: Label");
            return label;
        }

        /// <summary>
        /// Sets a special fields for a KCmdDropBox command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        private PelredexNBDropBox SetFieldsForKCmdDropBox(uint maxPointer)
        {
            // Optional values follow the flags: 0x8000 pen, 0x2000 family, 0x1000 size, 0x0800
            // style, and 0x0200 a 16-bit position; 0x0400 only marks the box clickable. The item
            // list always follows.
            PelredexNBDropBox dropbox = new PelredexNBDropBox(_currentColorScheme);

            AddFieldsForNBObject(dropbox, maxPointer);

            ushort flags = Get16(maxPointer);
            dropbox.SpecificFlags = flags;

            if ((flags & 0x8000) != 0)
            {
                dropbox.ForegroundColor = GetPen(maxPointer);
            }
            if ((flags & 0x2000) != 0)
            {
                dropbox.FontFamily = (PelredexFontFamily)Get8(maxPointer);
            }
            if ((flags & 0x1000) != 0)
            {
                dropbox.FontSize = Get8(maxPointer);
            }
            if ((flags & 0x0800) != 0)
            {
                dropbox.FontStyle = (PelredexFontStyle)Get8(maxPointer);
            }
            if ((flags & 0x0400) != 0)
            {
                dropbox.Clickable = true;
            }
            if ((flags & 0x0200) != 0)
            {
                dropbox.Position = Get16(maxPointer);
            }
            // The item count and strings are read whatever the flags say; a count of 0 gives an
            // empty array.
            int count = Get16(maxPointer);
            dropbox.Items = new string[count];
            for (int i = 0; i < count; i++)
            {
                dropbox.Items[i] = GetString(maxPointer);
            }

            if (currentPointer != maxPointer)
            {
                throw new Exception("Dropbox");
            }
            Console.WriteLine("Parser: Dropbox");
            return dropbox;
        }

        /// <summary>
        /// Sets a special fields for a KCmdCheckBox command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        private PelredexNBCheckBox SetFieldsForKCmdCheckBox(uint maxPointer)
        {
            // Font fields match the drop box, but 0x0400 carries a text string, and 0x0200 and
            // 0x0100 are data-free switches for Clickable and Flag.
            PelredexNBCheckBox checkbox = new PelredexNBCheckBox(_currentColorScheme);

            AddFieldsForNBObject(checkbox, maxPointer);

            ushort flags = Get16(maxPointer);
            checkbox.SpecificFlags = flags;

            if ((flags & 0x8000) != 0)
            {
                checkbox.ForegroundColor = GetPen(maxPointer);
            }
            if ((flags & 0x2000) != 0)
            {
                checkbox.FontFamily = (PelredexFontFamily)Get8(maxPointer);
            }
            if ((flags & 0x1000) != 0)
            {
                checkbox.FontSize = Get8(maxPointer);
            }
            if ((flags & 0x0800) != 0)
            {
                checkbox.FontStyle = (PelredexFontStyle)Get8(maxPointer);
            }
            if ((flags & 0x0400) != 0)
            {
                checkbox.Text = GetString(maxPointer);
            }
            if ((flags & 0x0200) != 0)
            {
                checkbox.Clickable = true;
            }
            if ((flags & 0x0100) != 0)
            {
                checkbox.Flag = true;
            }

            if (currentPointer != maxPointer)
            {
                throw new Exception("Checkbox");
            }
            Console.WriteLine("Parser: Checkbox");
            return checkbox;
        }
        
        /// <summary>
        /// Sets a special fields for a KCmdButton command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        private PelredexNBButton SetFieldsForKCmdButton(uint maxPointer)
        {
            // Optional font fields match the text label's, but the text string is always present
            // rather than gated by a flag.
            PelredexNBButton button = new PelredexNBButton(_currentColorScheme);

            AddFieldsForNBObject(button, maxPointer);

            ushort flags = Get16(maxPointer);
            button.SpecificFlags = flags;

            if ((flags & 0x8000) != 0)
            {
                button.ForegroundColor = GetPen(maxPointer);
            }
            if ((flags & 0x2000) != 0)
            {
                button.TextAlign = (PelredexTextAlign)Get8(maxPointer);
            }
            if ((flags & 0x1000) != 0)
            {
                button.FontFamily = (PelredexFontFamily)Get8(maxPointer);
            }
            if ((flags & 0x0800) != 0)
            {
                button.FontSize = Get8(maxPointer);
            }
            if ((flags & 0x0400) != 0)
            {
                button.FontStyle = (PelredexFontStyle)Get8(maxPointer);
            }
            // This read is unconditional, so a button record without a string fails on its 16-bit
            // length read.
            button.Text = GetString(maxPointer);
            button.SingleLine = ((flags & 0x0100) != 0);
            if (currentPointer != maxPointer)
            {
                throw new Exception("Button");
            }
            return button;
        }

        /// <summary>
        /// Sets a special fields for a KCmdImageButton command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        private PelredexNBImageButton SetFieldsForKCmdImageButton(uint maxPointer)
        {
            // The normal image reference is always present: a 32-bit image id, 16-bit width and
            // height, then a 16-bit value that is read and discarded, 10 bytes in all. A second
            // reference with the same layout follows only when flag 0x8000 is set.
            PelredexNBImageButton button = new PelredexNBImageButton();

            AddFieldsForNBObject(button, maxPointer);
            ushort flags = Get16(maxPointer);
            button.SpecificFlags = flags;

            PelredexImageRef normalImage = new PelredexImageRef(Get32(maxPointer),
                                                        new PelredexSize(Get16(maxPointer), Get16(maxPointer)));
            // Consumed only to keep the pointer at the next field.
            Get16(maxPointer);
            button.NormalImage = normalImage;

            if ((flags & 0x8000) != 0)
            {
                PelredexImageRef selectedImage = new PelredexImageRef(Get32(maxPointer),
                                                        new PelredexSize(Get16(maxPointer), Get16(maxPointer)));
                Get16(maxPointer);
                button.SelectedImage = selectedImage;
            }

            // 0x4000 carries no data.
            button.Stretch = ((flags & 0x4000) != 0);

            if (currentPointer != maxPointer)
            {
                throw new Exception("Button");
            }
            return button;
        }

        /// <summary>
        /// Sets a special fields for a KCmdTextField command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        private PelredexNBTextField SetFieldsForKCmdTextField(uint maxPointer)
        {
            // 0x0040 text and 0x0020 prompt are alternatives. With 0x0040 set, one string is read
            // as text and 0x0020 is ignored; with only 0x0020 set, the string is read and
            // PromptFlag is set.
            PelredexNBTextField textField = new PelredexNBTextField(_currentColorScheme);

            AddFieldsForNBObject(textField, maxPointer);

            ushort flags = Get16(maxPointer);
            textField.SpecificFlags = flags;

            if ((flags & 0x8000) != 0)
            {
                textField.ForegroundColor = GetPen(maxPointer);
            }
            if ((flags & 0x2000) != 0)
            {
                textField.TextAlign = (PelredexTextAlign)Get8(maxPointer);
            }
            if ((flags & 0x1000) != 0)
            {
                textField.FontFamily = (PelredexFontFamily)Get8(maxPointer);
            }
            if ((flags & 0x0800) != 0)
            {
                textField.FontSize = Get8(maxPointer);
            }
            if ((flags & 0x0400) != 0)
            {
                textField.FontStyle = (PelredexFontStyle)Get8(maxPointer);
            }
            if ((flags & 0x0200) != 0)
            {
                textField.Clickable = true;
            }
            if ((flags & 0x0100) != 0)
            {
                textField.AutoSelection = true;
            }
            // The input mode byte comes after the style value in the stream, matching its lower
            // bit.
            if ((flags & 0x0080) != 0)
            {
                textField.InputMode = (PelredexInputMode)Get8(maxPointer);
            }
            if ((flags & 0x0040) != 0)
            {
                textField.Text = GetString(maxPointer);
            }
            else
            {
                if ((flags & 0x0020) != 0)
                {
                    textField.Text = GetString(maxPointer);
                    textField.PromptFlag = true;
                }
            }
            textField.SingleLine = ((flags & 0x0010) != 0);
            if (currentPointer != maxPointer)
            {
                throw new Exception("Text Label");
            }
            Console.WriteLine("Parser: Text field");
            return textField;
        }

        /// <summary>
        /// Sets a special fields for a KCmdImageBlock command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        /// <returns>image block</returns>
        private PelredexNBImageBlock SetFieldsForKCmdImageBlock(uint maxPointer)
        {
            // Stretch 0x8000 has no data; the image reference uses the same 10-byte layout as
            // image buttons, including the discarded trailing 16-bit value.
            PelredexNBImageBlock block = new PelredexNBImageBlock();

            AddFieldsForNBObject(block, maxPointer);

            ushort flags = Get16(maxPointer);
            block.SpecificFlags = flags;
            block.Stretch = ((flags & 0x8000) != 0);

            PelredexImageRef image = new PelredexImageRef(Get32(maxPointer),
                                                  new PelredexSize(Get16(maxPointer), Get16(maxPointer)));
            Get16(maxPointer);
            block.Image = image;

            if (currentPointer != maxPointer)
            {
                throw new Exception("Image Block");
            }
            Console.WriteLine("Parser: ImageBlock");
            return block;
        }

        /// <summary>
        /// Sets a special fields for a KCmdList command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        private PelredexNBList SetFieldsForKCmdList(uint maxPointer)
        {
            // 0x8000, 0x4000, 0x0200 and 0x0100 are switches. 0x2000 orientation and 0x1000 scroll
            // direction add a byte each, and 0x0800 buffer size and 0x0400 initial focus add 16
            // bits each, read in that order before the child items.
            PelredexNBList list = new PelredexNBList(_currentColorScheme);

            AddFieldsForNBObject(list, maxPointer);

            ushort flags = Get16(maxPointer);
            list.SpecificFlags = flags;

            if ((flags & 0x8000) != 0)
            {
                list.ExtendableFlag = true;
            }
            if ((flags & 0x4000) != 0)
            {
                list.ClickableFlag = true;
            }
            if ((flags & 0x2000) != 0)
            {
                list.Orientation = (PelredexOrientation)Get8(maxPointer);
            }
            if ((flags & 0x1000) != 0)
            {
                list.ScrollDirection = (PelredexDirection)Get8(maxPointer);
            }
            if ((flags & 0x0800) != 0)
            {
                list.BufferSize = Get16(maxPointer);
            }
            if ((flags & 0x0400) != 0)
            {
                list.InitialFocus = Get16(maxPointer);
            }
            if ((flags & 0x0200) != 0)
            {
                list.SeparatorFlag = true;
            }
            if ((flags & 0x0100) != 0)
            {
                list.ExtensiveSeparatorFlag = true;
            }

            AddChildrenForNBObjects(list, maxPointer);
            Console.WriteLine("Parser: List");
            return list;
        }

        /// <summary>
        /// Sets a special fields for a KCmdRectangle command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        private PelredexNBRectangle SetFieldsForKCmdRectangle(uint maxPointer)
        {
            // 0x8000 adds a pen and 0x2000 a 16-bit stroke thickness; 0x4000 reads nothing for
            // rectangles and ellipses.
            PelredexNBRectangle rect = new PelredexNBRectangle();

            AddFieldsForNBObject(rect, maxPointer);

            ushort flags = Get16(maxPointer);
            rect.SpecificFlags = flags;

            if ((flags & 0x8000) != 0)
            {
                rect.ForegroundColor = GetPen(maxPointer);
            }
            if ((flags & 0x2000) != 0)
            {
                rect.StrokeThickness = Get16(maxPointer);
            }
            if (currentPointer != maxPointer)
            {
                throw new Exception("Rectangle");
            }
            return rect;
        }

        /// <summary>
        /// Sets a special fields for a KCmdEllipse command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        private PelredexNBEllipse SetFieldsForKCmdEllipse(uint maxPointer)
        {
            // Same layout as the rectangle record.
            PelredexNBEllipse elli = new PelredexNBEllipse();

            AddFieldsForNBObject(elli, maxPointer);

            ushort flags = Get16(maxPointer);
            elli.SpecificFlags = flags;

            if ((flags & 0x8000) != 0)
            {
                elli.ForegroundColor = GetPen(maxPointer);
            }
            if ((flags & 0x2000) != 0)
            {
                elli.StrokeThickness = Get16(maxPointer);
            }
            if (currentPointer != maxPointer)
            {
                throw new Exception("Ellipse");
            }
            return elli;
        }

        /// <summary>
        /// Sets a special fields for a KCmdLine command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        private PelredexNBLine SetFieldsForKCmdLine(uint maxPointer)
        {
            // Reads pen, direction and thickness in that order, following bits 0x8000, 0x4000 and
            // 0x2000; the direction is 16 bits.
            PelredexNBLine line = new PelredexNBLine();

            AddFieldsForNBObject(line, maxPointer);

            ushort flags = Get16(maxPointer);
            line.SpecificFlags = flags;

            if ((flags & 0x8000) != 0)
            {
                line.ForegroundColor = GetPen(maxPointer);
            }
            if ((flags & 0x4000) != 0)
            {
                line.Direction = (PelredexDirectionDraw)Get16(maxPointer);
            }
            if ((flags & 0x2000) != 0)
            {
                line.StrokeThickness = Get16(maxPointer);
            }
            if (currentPointer != maxPointer)
            {
                throw new Exception("Line");
            }
            return line;
        }

        /// <summary>
        /// Sets a special fields for a KCmdPolygon command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        private PelredexNBPolygon SetFieldsForKCmdPolygon(uint maxPointer)
        {
            // After the optional pen and thickness comes a 16-bit point count and that many x, y
            // pairs of unsigned 16-bit values. Example: count 3 takes 2 + 3 * 4 = 14 bytes.
            PelredexNBPolygon poly = new PelredexNBPolygon();

            AddFieldsForNBObject(poly, maxPointer);
            ushort flags = Get16(maxPointer);
            poly.SpecificFlags = flags;

            if ((flags & 0x8000) != 0)
            {
                poly.ForegroundColor = GetPen(maxPointer);
            }
            if ((flags & 0x2000) != 0)
            {
                poly.StrokeThickness = Get16(maxPointer);
            }

            ushort count = Get16(maxPointer);
            poly.Points = new PointCollection(count);

            for (ushort i = 0; i < count; i++)
            {
                // Arguments are evaluated left to right, so x is read before y.
                poly.Points.Add(new System.Windows.Point(Get16(maxPointer), Get16(maxPointer)));
            }

            if (currentPointer != maxPointer)
            {
                throw new Exception("Polygon");
            }
            return poly;
        }
        #endregion

        #region Set of Children
        /// <summary>
        /// Sets children for an PelredexNBObject
        /// </summary>
        /// <param name="obj">the object</param>
        /// <param name="maxPointer">the maximal pointer</param>
        private void AddChildrenForNBObjects(PelredexNBObject obj, uint maxPointer)
        {
            // Reads child records until the parent bound. Each known child reader is given its own
            // bound and either ends exactly there or throws, so the pointer is moved here only for
            // unknown codes.
            while (currentPointer < maxPointer)
            {
                uint cmdLength = Get24(maxPointer);
                PelredexCode childCode = (PelredexCode)Get8(maxPointer);

                // Length of command in buffer is greater at 4 bytes then when created
                uint maxPnt = GetChildBound(cmdLength, maxPointer);

                switch (childCode)
                {
                    case PelredexCode.KCmdLinearLayout:
                        obj.AddChild(SetFieldsForKCmdLinearLayout(maxPnt));
                        break;

                    case PelredexCode.KCmdGrid:
                        obj.AddChild(SetFieldsForKCmdGrid(maxPnt));
                        break;

                    case PelredexCode.KCmdAbsoluteLayout:
                        obj.AddChild(SetFieldsForKCmdAbsolute(maxPnt));
                        break;

                    case PelredexCode.KCmdSelectable:
                        obj.AddChild(SetFieldsForKCmdSelectable(maxPnt));
                        break;

                    case PelredexCode.KCmdCell:
                        obj.AddChild(SetFieldsForKCmdCell(maxPnt));
                        break;

                    case PelredexCode.KCmdTextLabel:
                        obj.AddChild(SetFieldsForKCmdTextLabel(maxPnt));
                        break;

                    case PelredexCode.KCmdDropBox:
                        obj.AddChild(SetFieldsForKCmdDropBox(maxPnt));
                        break;

                    case PelredexCode.KCmdCheckBox:
                        obj.AddChild(SetFieldsForKCmdCheckBox(maxPnt));
                        break;

                    case PelredexCode.KCmdButton:
                        obj.AddChild(SetFieldsForKCmdButton(maxPnt));
                        break;

                    case PelredexCode.KCmdImageButton:
                        obj.AddChild(SetFieldsForKCmdImageButton(maxPnt));
                        break;

                    case PelredexCode.KCmdTextField:
                        obj.AddChild(SetFieldsForKCmdTextField(maxPnt));
                        break;

                    case PelredexCode.KCmdImageBlock:
                        obj.AddChild(SetFieldsForKCmdImageBlock(maxPnt));
                        break;

                    case PelredexCode.KCmdList:
                        obj.AddChild(SetFieldsForKCmdList(maxPnt));
                        break;

                    case PelredexCode.KCmdShapeRectangle:
                        obj.AddChild(SetFieldsForKCmdRectangle(maxPnt));
                        break;

                    case PelredexCode.KCmdShapeEllipse:
                        obj.AddChild(SetFieldsForKCmdEllipse(maxPnt));
                        break;

                    case PelredexCode.KCmdShapeLine:
                        obj.AddChild(SetFieldsForKCmdLine(maxPnt));
                        break;

                    case PelredexCode.KCmdShapePolygon:
                        obj.AddChild(SetFieldsForKCmdPolygon(maxPnt));
                        break;

                    // Unknown children are skipped by jumping to their bound, and their code is
                    // logged.
                    default:
                        currentPointer = maxPnt;
                        Console.WriteLine("Parser: Unknown " + childCode);
                        break;
                }
            }
            if (currentPointer != maxPointer)
            {
                throw new Exception("NB");
            }
        }

        /// <summary>
        /// Sets common fields for an PelredexNBObject
        /// </summary>
        /// <param name="obj">the object</param>
        /// <param name="maxPointer">the maximal pointer</param>
        private void AddFieldsForNBObject(PelredexNBObject obj, uint maxPointer)
        {
            // Common prefix of every native-basic object: a 16-bit control id and 16-bit common
            // flags, then optional margin and padding (four 16-bit values each), origin and size
            // (two each) for bits 0x8000 down to 0x1000.
            obj.ControlId = Get16(maxPointer);

            ushort flags = Get16(maxPointer);

            obj.CommonFlags = flags;

            if ((flags & 0x8000) != 0)
            {
                obj.Margin = new PelredexThickness(Get16(maxPointer), Get16(maxPointer), Get16(maxPointer), Get16(maxPointer));
            }
            if ((flags & 0x4000) != 0)
            {
                obj.Padding = new PelredexThickness(Get16(maxPointer), Get16(maxPointer), Get16(maxPointer), Get16(maxPointer));
            }
            if ((flags & 0x2000) != 0)
            {
                obj.Origin = new PelredexPoint(Get16(maxPointer), Get16(maxPointer));
            }
            if ((flags & 0x1000) != 0)
            {
                obj.Size = new PelredexSize(Get16(maxPointer), Get16(maxPointer));
            }

            // Sizing mode per axis reads no bytes. A dimension above 0.5 is fixed; otherwise bit
            // 0x0200 (width) or 0x0100 (height) picks WrapContent, and its absence picks
            // FillParent. Example: size 0 by 40 with 0x0200 set gives WrapContent horizontally and
            // FixedSize vertically.
            if (obj.Size.Width > 0.5)
            {
                obj.HorizontalSizeComputing = PelredexSizeComputing.FixedSize;
            }
            else
            {
                if ((flags & 0x0200) != 0)
                {
                    obj.HorizontalSizeComputing = PelredexSizeComputing.WrapContent;
                }
                else
                {
                    obj.HorizontalSizeComputing = PelredexSizeComputing.FillParent;
                }
            }
            if (obj.Size.Height > 0.5)
            {
                obj.VerticalSizeComputing = PelredexSizeComputing.FixedSize;
            }
            else
            {
                if ((flags & 0x0100) != 0)
                {
                    obj.VerticalSizeComputing = PelredexSizeComputing.WrapContent;
                }
                else
                {
                    obj.VerticalSizeComputing = PelredexSizeComputing.FillParent;
                }
            }
            // The alignment bytes and the background pen come after the size in the stream.
            if ((flags & 0x0800) != 0)
            {
                obj.HorizontalAlignment = (PelredexHorizontalAlignment)Get8(maxPointer);
            }
            if ((flags & 0x0400) != 0)
            {
                obj.VerticalAlignment = (PelredexVerticalAlignment)Get8(maxPointer);
            }
            if ((flags & 0x0080) != 0)
            {
                obj.Background = GetPen(maxPointer);
            }
        }

        /// <summary>
        /// Sets a special fields for KCmdFunc command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        private PelredexCommand SetFieldsForKCmdFunc(uint maxPointer)
        {
            // Two 32-bit ids, then at most one nested record; only a function call child is
            // parsed.
            PelredexCommand cmd = new PelredexCommand(PelredexCode.KCmdFunc);

            cmd.AddField("Client ID", Get32(maxPointer));
            cmd.AddField("Connection ID", Get32(maxPointer));

            if (currentPointer < maxPointer)
            {
                uint cmdLength = Get24(maxPointer);
                PelredexCode childCode = (PelredexCode)Get8(maxPointer);
                // A child with another code is not consumed past its header, so unless its body is
                // empty and it ends the command, the check below throws.
                if (childCode == PelredexCode.KCmdFuncCall)
                {
                    cmd.AddChild(SetFieldsForKCmdFuncCall(GetChildBound(cmdLength, maxPointer)));
                }
            }

            if (currentPointer != maxPointer)
            {
                throw new Exception("Func");
            }
            return cmd;
        }

        /// <summary>
        /// Sets a special fields for KCmdFuncCall command
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        private PelredexFunction SetFieldsForKCmdFuncCall(uint maxPointer)
        {
            PelredexFunction func = null;

            // A 16-bit function code then a 16-bit call id, both ahead of the function-specific
            // data.
            PelredexFunctionCode funcCode = (PelredexFunctionCode)Get16(maxPointer);
            ushort callId = Get16(maxPointer);

            switch (funcCode)
            {
                case PelredexFunctionCode.Positioning:
                    func = GetFunctionPositioning(maxPointer);
                    break;

                case PelredexFunctionCode.Barcodes:
                    func = GetFunctionBarcode(maxPointer);
                    break;

                // Unknown functions skip their data and yield a placeholder with code None, so the
                // call id is still delivered.
                default:
                    currentPointer = maxPointer;
                    func = new PelredexFunction();
                    func.FunctionCode = PelredexFunctionCode.None;
                    break;
            }
            // Set after the switch so that every branch, including the placeholder, carries the
            // id.
            func.CallId = callId;

            if (currentPointer != maxPointer)
            {
                throw new Exception("FuncCall");
            }
            return func;
        }

        /// <summary>
        /// Sets special fields for PelredexFunctionPositioning function
        /// </summary>
        /// <param name="maxPointer"></param>
        /// <returns></returns>
        private PelredexFunctionPositioning GetFunctionPositioning(uint maxPointer)
        {
            PelredexFunctionPositioning f = new PelredexFunctionPositioning();
            // Only the Init subcommand carries data: a mode byte, a 16-bit timeout and a 16-bit
            // interval. Other subcommands are one byte, and any trailing bytes fail the caller's
            // bound check.
            f.subcommand = (PelredexPositioningSubcode)Get8(maxPointer);
            if (f.subcommand == PelredexPositioningSubcode.Init)
            {
                f.mode = (PelredexPositioningMode)Get8(maxPointer);
                f.timeout = Get16(maxPointer);
                f.interval = Get16(maxPointer);
            }
            return f;
        }

        /// <summary>
        /// Sets special fields for PelredexFunctionBarcode function
        /// </summary>
        /// <param name="maxPointer"></param>
        /// <returns></returns>
        private PelredexFunctionBarcode GetFunctionBarcode(uint maxPointer)
        {
            PelredexFunctionBarcode f = new PelredexFunctionBarcode();
            // Barcode call data is a single 16-bit flags value.
            f.Flags = Get16(maxPointer);
            return f;
        }
        #endregion

        #region Load value of fields

        /// <summary>
        /// Loads an image header from a buffer
        /// </summary>
        /// <param name="maxPointer"></param>
        /// <returns></returns>
        private PelredexImage SetFieldsForKCmdImage(uint maxPointer)
        {
            PelredexImage image = new PelredexImage();
            image.ImageId = Get32(maxPointer);
            image.Size = new PelredexSize(Get16(maxPointer), Get16(maxPointer));

            RequestedImages.Add(image.ImageId);

            if (currentPointer != maxPointer)
            {
                throw new Exception("Image");
            }
            return image;
        }

        /// <summary>
        /// Loads a list of image fragments
        /// </summary>
        /// <param name="maxPointer"></param>
        /// <returns></returns>
        private List<PelredexImageFragment> GetFragments(uint maxPointer)
        {
            // A 16-bit count, then for each fragment the origin x, y and the width, height (16
            // bits each), followed by an embedded image with its own length prefix.
            int count = Get16(maxPointer);
            List<PelredexImageFragment> pl = new List<PelredexImageFragment>(count);
            for (int i = 0; i < count; i++)
            {
                PelredexImageFragment f = new PelredexImageFragment();
                f.Origin = new PelredexPoint(Get16(maxPointer), Get16(maxPointer));
                f.Size = new PelredexSize(Get16(maxPointer), Get16(maxPointer));
                f.Image = GetImage(maxPointer);
                pl.Add(f);
            }
            if (currentPointer != maxPointer)
            {
                throw new Exception("Fragments");
            }
            return pl;
        }

        /// <summary>
        /// Creates a wall paper either from color or from a set of pictures
        /// </summary>
        /// <param name="maxPointer"></param>
        /// <returns></returns>
        private PelredexWallPaper SetFieldsForKCmdWallPaper(uint maxPointer)
        {
            PelredexWallPaper wp = new PelredexWallPaper();
            // The Color type is followed by a 4-byte color; every other type value is read as a
            // wrap mode byte and an embedded image.
            wp.WallPaperType = (PelredexWallPaperType)Get8(maxPointer);
            if (wp.WallPaperType == PelredexWallPaperType.Color)
            {
                wp.Color = GetColor(maxPointer);
            }
            else
            {
                wp.WrapMode = (PelredexWrapMode)Get8(maxPointer);
                wp.Image = GetImage(maxPointer);
            }
            if (currentPointer != maxPointer)
            {
                throw new Exception("Wall paper");
            }
            return wp;
        }
        #endregion

        #region Data block readers
        /// <summary>
        /// Returns the end pointer of a nested command whose length includes its 4-byte header
        /// </summary>
        /// <param name="cmdLength">length of the nested command</param>
        /// <param name="maxPointer">the maximal pointer of the enclosing command</param>
        /// <returns>the maximal pointer of the nested command</returns>
        private uint GetChildBound(uint cmdLength, uint maxPointer)
        {
            // cmdLength counts the child's own 4-byte header, already consumed, so the body ends
            // cmdLength - 4 bytes on. The sum is taken in 64 bits so a huge length cannot wrap
            // below the parent bound. Example: currentPointer 100, cmdLength 10 and parent bound
            // 120 give 106, while cmdLength 30 would reach 126 and throw.
            if (cmdLength < 4 || (ulong)currentPointer + (cmdLength - 4) > maxPointer)
            {
                throw new Exception("Length");
            }
            return currentPointer + cmdLength - 4;
        }

        /// <summary>
        /// Reads one byte from a buffer
        /// </summary>
        /// <returns>byte value</returns>
        private byte Get8(uint maxPointer)
        {
            // Each reader checks only against the bound it is given, then advances currentPointer
            // by the bytes it read.
            if ((currentPointer + 1) > maxPointer)
            {
                throw new Exception("8");
            }
            return currentData[currentPointer++];
        }

        /// <summary>
        /// Reads two bytes (short) from buffer
        /// </summary>
        /// <returns>short value</returns>
        private ushort Get16(uint maxPointer)
        {
            if ((currentPointer + 2) > maxPointer)
            {
                throw new Exception("16");
            }
            // Little-endian, first byte low. C# evaluates operands left to right, so the two
            // post-increments read consecutive bytes; bytes 0x34, 0x12 give 0x1234.
            return (ushort)(currentData[currentPointer++] + (currentData[currentPointer++] << 8));
        }

        /// <summary>
        /// Reads three bytes from buffer
        /// Length field has three bytes
        /// </summary>
        /// <returns>UInt32 answer from three bytes length</returns>
        private uint Get24(uint maxPointer)
        {
            if ((currentPointer + 3) > maxPointer)
            {
                throw new Exception("24");
            }
            // Bytes 0x0C, 0x00, 0x00 give 12; the top byte of the result is always 0, so values
            // stay below 16,777,216.
            return (uint)(currentData[currentPointer++] + (currentData[currentPointer++] << 8) +
                   (currentData[currentPointer++] << 16));
        }

        /// <summary>
        /// Reads four bytes from buffer
        /// </summary>
        /// <returns>UInt32 answer</returns>
        private uint Get32(uint maxPointer)
        {
            if ((currentPointer + 4) > maxPointer)
            {
                throw new Exception("32");
            }
            // Same little-endian order over four bytes, lowest first.
            return (uint)(currentData[currentPointer++] + (currentData[currentPointer++] << 8) +
                   (currentData[currentPointer++] << 16) + (currentData[currentPointer++] << 24));
        }

        /// <summary>
        /// Reads a string from buffer
        /// </summary>
        /// <returns>decoded string</returns>
        private string GetString(uint maxPointer)
        {
            // The prefix is a 16-bit count of UTF-16 code units, not bytes; the text then takes
            // twice that many bytes, decoded as little-endian UTF-16. Example: count 3 consumes 2
            // + 6 bytes, and a count of 0 gives an empty string.
            uint size = Get16(maxPointer);
            if ((currentPointer + 2 * size) > maxPointer)
            {
                throw new Exception("String");
            }
            string str = Encoding.Unicode.GetString(currentData, (int)currentPointer, (int)size * 2);
            currentPointer += size * 2;
            return str;
        }

        /// <summary>
        /// Reads a brush from buffer
        /// </summary>
        /// <returns>an object of PelredexBrush type</returns>
        private PelredexBrush GetPen(uint maxPointer)
        {
            // A brush is itself a nested record: a 24-bit length including its 4-byte header, then
            // a type byte. The parameter is reused as the brush's own bound, checked in 64 bits as
            // in GetChildBound.
            uint length = Get24(maxPointer);
            PelredexBrushType type = (PelredexBrushType)Get8(maxPointer);
            if (length < 4 || (ulong)currentPointer + (length - 4) > maxPointer)
            {
                throw new Exception("Pen");
            }
            maxPointer = currentPointer + length - 4;
            PelredexBrush brush = null;
            switch (type)
            {
                case PelredexBrushType.Color:
                    brush = new PelredexColorBrush(GetColor(maxPointer));
                    break;

                case PelredexBrushType.Gradient:
                    PelredexGradientBrush br = new PelredexGradientBrush();
                    br.Orientation = (PelredexGradientOrientation)Get8(maxPointer);
                    // All stop values come first, then all colors, one per stop in the same order.
                    ushort numberOfPoints = Get16(maxPointer);
                    for (int i = 0; i < numberOfPoints; i++)
                    {
                        br.AddPoint(Get16(maxPointer));
                    }
                    for (int i = 0; i < numberOfPoints; i++)
                    {
                        br.AddColor(GetColor(maxPointer));
                    }
                    brush = br;
                    break;

                case PelredexBrushType.Image:
                    PelredexImageBrush ib = new PelredexImageBrush();
                    ib.WrapMode = (PelredexImageWrapMode)Get8(maxPointer);

                    // Image reference: a 32-bit id, 16-bit width and height, then a 16-bit value
                    // that is read and discarded.
                    ib.ImageRef = new PelredexImageRef(Get32(maxPointer), new PelredexSize(Get16(maxPointer), Get16(maxPointer)));
                    Get16(maxPointer);

                    // Records the id so that callers can see which images the parsed records refer
                    // to.
                    RequestedImages.Add(ib.ImageRef.ImageId);
                    ib.Dispatcher = Dispatcher;
                    brush = ib;
                    break;

                // An unknown brush type yields a color brush built from four zero components, and
                // its body is skipped by the jump below.
                default:
                    brush = new PelredexColorBrush(0, 0, 0, 0);
                    break;
            }
            // Jumping to the brush bound skips any bytes a brush type did not read, so the caller
            // continues at its next field.
            currentPointer = maxPointer;
            return brush;
        }

        /// <summary>
        /// Reads a color from buffer
        /// </summary>
        /// <returns>an object of PelredexColor type</returns>
        private PelredexColor GetColor(uint maxPointer)
        {
            // Four single bytes in stream order, passed to the constructor in that order.
            return new PelredexColor(Get8(maxPointer), Get8(maxPointer), Get8(maxPointer), Get8(maxPointer));
        }

        /// <summary>
        /// Reads an image from buffer
        /// </summary>
        /// <param name="maxPointer">the maximal pointer</param>
        /// <returns>a bitmap</returns>
        private BitmapFrame GetImage(uint maxPointer)
        {
            // Unlike child records and brushes, this 24-bit length counts only the image data
            // after the 4-byte prefix. Example: a prefix at offset 1000 with length 500 puts the
            // data at offsets 1004 to 1503, so the bound must be at least 1504.
            uint length = Get24(maxPointer);
            PelredexImageFormat fmt = (PelredexImageFormat)Get8(maxPointer);
            if ((currentPointer + length) > maxPointer)
            {
                throw new Exception("Image");
            }
            BitmapFrame bmp = null;

            // Formats other than these three decode nothing and return null, but their bytes are
            // still skipped below.
            switch (fmt)
            {
                case PelredexImageFormat.Jpeg:
                case PelredexImageFormat.PNG:
                case PelredexImageFormat.OptimizedPNG:
                    // The stream reads straight from the shared buffer segment; OnLoad makes the
                    // decoder read all pixel data during creation, and only the first frame is
                    // kept.
                    MemoryStream ms = new MemoryStream(currentData, (int)currentPointer, (int)length);

                    bmp = BitmapDecoder.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
                    break;
            }
            currentPointer += length;
            return bmp;
        }

        #endregion
    }
}
