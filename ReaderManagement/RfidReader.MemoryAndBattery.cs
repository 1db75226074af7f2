/*
 * Builds text commands for tag memory, a display, battery charging, the reader's internal tag
 * store, a prepared-write buffer and the device clock, and queues each through AddRequestToQueue.
 * Most queries attach a mutable event-args object as Parameters[0] of the Request. The matching
 * Parse...Answer method receives the reader's reply one line at a time and fills that object from
 * data lines. On a line equal to "OK" or starting with "ERROR" it raises the success or failure
 * event and sets waitForConfirmation back to RequestType.None. Reading all stored tags loops,
 * queuing the next batch after every full one.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ReaderManagement
{
    public partial class RfidReader
    {

        #region Set LED State

        /// <summary>
        /// Queues a set-LED request for one antenna, with state and retries carried in
        /// GetSetLEDStateArgs. A state outside 0 to 2 is dropped silently: nothing is queued and no
        /// event fires. On a test reader the success event fires at once with the requested values,
        /// and the request is still queued afterwards.
        /// </summary>
        public void SetLEDStateSingle(int antenna, short state, short retries)
        {

            // Anything but state 0, 1 or 2 is invalid
            if (state != 0 && state != 1 && state != 2)
            {
                return;
            }

            if (IsTestReader)
            {
                OnSetLEDStateSuccessful(new LEDStateSingleEventArgs(antenna, state));
            }

            this.AddRequestToQueue(new Request(new GetSetLEDStateArgs(antenna, state, retries), RequestType.SetLEDState));

        }

        #endregion

        #region Tag Memory And Display

        /// <summary>
        /// Queues an "AT+R" block read with no argument checks. For uid "E004", block 3 and count 2
        /// the command is "AT+R,E004,3,2\r\n". The uid is also the first payload element, under the
        /// same RequestType.ReadTagMemory that ReadTagMemory uses.
        /// </summary>
        public void ReadTagMemoryBlock(string uid, int blockId, int count)
        {
            this.AddRequestToQueue(new Request(new string[] { uid, "AT+R," + uid + "," + blockId.ToString() + "," + count + "\r\n" }, RequestType.ReadTagMemory));
        }

        /// <summary>
        /// Returns false and queues nothing when uid is null or empty, pos is negative or length is
        /// below 1. Otherwise it queues "AT+Read,&lt;uid&gt;,&lt;pos&gt;,&lt;length&gt;\r\n" and
        /// returns true, which only means the request was queued, not that the tag answered.
        /// </summary>
        public bool ReadTagMemory(string uid, int pos, int length)
        {
            if (string.IsNullOrEmpty(uid) || pos < 0 || length < 1)
            {
                return false;
            }
            this.AddRequestToQueue(new Request(new string[] { uid, "AT+Read," + uid + "," + pos.ToString() + "," + length + "\r\n" }, RequestType.ReadTagMemory));
            return true;
        }
        /// <summary>
        /// Writes the given content in string format to the memory of the given tag.
        /// </summary>
        /// <param name="uid">Uid of the tag to write the content to.</param>
        /// <param name="pos">Position the content is written at.</param>
        /// <param name="mem">Content that is written to the tag.</param>
        public void WriteTagMemory(string uid, int pos, string mem)
        {
            // Uses the default priority and no identifier.
            WriteTagMemory(uid, pos, mem, RfidReader.RequestPriority.Default, null);
        }

        /// <summary>
        /// Writes the given content in string format to the memory of the given tag.
        /// </summary>
        /// <param name="uid">Uid of the tag to write the content to.</param>
        /// <param name="pos">Position the content is written at.</param>
        /// <param name="mem">Content that is written to the tag.</param>
        /// <param name="priority">The RequestPriority in which the request to write the content is treated in the RequestQueue.</param>
        /// <param name="identifier">String used by the corresponding register to identify the answer of the write-event.</param>
        public void WriteTagMemory(string uid, int pos, string mem, RfidReader.RequestPriority priority, object identifier)
        {
            // Null or empty content queues nothing and raises no event.
            if (string.IsNullOrEmpty(mem))
            {
                return;
            }
            // memBytes gives the event args one byte per character of the text. The command itself
            // carries the string, not these bytes.
            byte[] memBytes = new byte[mem.Length];
            for (int i = 0; i < mem.Length; i++)
            {
                try
                {
                    // Convert.ToByte(char) throws OverflowException for characters above U+00FF.
                    // Such a character becomes 0 in memBytes, while the string that is sent keeps
                    // it, so "A€" gives memBytes {0x41, 0}.
                    memBytes[i] = Convert.ToByte(mem[i]);
                }
                catch (Exception)
                {
                    memBytes[i] = 0;
                }
            }
            // The header gives mem.Length as a count of characters, then "\r", then the content
            // with no trailing line break: pos 4 and "AB" give "AT+Write,<uid>,4,2\rAB". The
            // identifier is stored only in MemoryContentArgs, and null is passed in the Request's
            // identifier slot.
            this.AddRequestToQueue(new Request(
                new string[] { uid, "AT+Write," + uid + "," + pos.ToString() + "," + mem.Length.ToString() + "\r" + mem },
                RequestType.WriteTagMemory,
                null, null,
                new MemoryContentArgs() { Uid = uid, Position = pos, Content = memBytes, Identifier = identifier }),
                        priority);
        }

        /// <summary>
        /// Writes the given content in byte format to the memory of the given tag.
        /// </summary>
        /// <param name="uid">Uid of the tag to write the content to.</param>
        /// <param name="pos">Position the content is written at.</param>
        /// <param name="mem">Content that is written to the tag.</param>
        public void WriteTagMemory(string uid, int pos, byte[] mem)
        {
            // Uses the default priority and no identifier.
            WriteTagMemory(uid, pos, mem, RfidReader.RequestPriority.Default, null);
        }

        /// <summary>
        /// Writes the given content in byte format to the memory of the given tag.
        /// </summary>
        /// <param name="uid">Uid of the tag to write the content to.</param>
        /// <param name="pos">Position the content is written at.</param>
        /// <param name="mem">Content that is written to the tag.</param>
        /// <param name="priority">The RequestPriority in which the request to write the content is treated in the RequestQueue.</param>
        /// <param name="identifier">String used by the corresponding register to identify the answer of the write-event.</param>
        public void WriteTagMemory(string uid, int pos, byte[] mem, RfidReader.RequestPriority priority, object identifier)
        {
            // A null array queues nothing; an empty array still queues a write announcing length
            // 0.
            if (mem == null)
            {
                return;
            }
            // The payload is an object array whose third element is the raw byte array, following
            // the "\r"-terminated text header, so the binary content travels apart from the
            // command text. The identifier goes both to the Request and to MemoryContentArgs, and
            // Content refers to the caller's array.
            this.AddRequestToQueue(new Request(
                new object[] { uid, "AT+Write," + uid + "," + pos.ToString() + "," + mem.Length.ToString() + "\r", mem },
                RequestType.WriteTagMemory,
                null, identifier,
                new MemoryContentArgs() { 
                    Uid = uid, 
                    Position = pos, 
                    Content = mem, 
                    Identifier = identifier 
                }),
                priority);
        }

        /// <summary>
        /// Null content is sent as an empty string, giving "AT+WriteDisplay=\r\n". The event args
        /// hold the same text and the identifier so handlers can match the outcome to the call.
        /// </summary>
        public void WriteDisplay(string content, object identifier)
        {
            if (content == null)
            {
                content = "";
            }
            this.AddRequestToQueue(new Request(
                "AT+WriteDisplay=" + content + "\r\n",
                RequestType.WriteDisplay,
                null, identifier,
                new WriteDisplayEventArgs(content) { Identifier = identifier })
                );
        }

        /// <summary>
        /// Reads its event args from CurrentRequest.Arguments rather than Parameters[0], because
        /// WriteDisplay places them in the Request's arguments slot. Only an exact "OK" or a line
        /// starting with "ERROR" ends the exchange; any other line is ignored and
        /// waitForConfirmation stays as it was.
        /// </summary>
        private void ParseWriteDisplayAnswer(string answer)
        {
            if (answer.Equals("OK"))
            {
                TriggerEventInContext(writeDisplaySuccessful, CurrentRequest.Arguments as WriteDisplayEventArgs);
                this.waitForConfirmation = RequestType.None;
                return;
            }
            else if (answer.StartsWith("ERROR"))
            {
                TriggerEventInContext(writeDisplayFailed, CurrentRequest.Arguments as WriteDisplayEventArgs);
                this.waitForConfirmation = RequestType.None;
                return;
            }
        }

        /// <summary>
        /// Both events carry the WriteDisplayEventArgs queued by WriteDisplay, so handlers see the
        /// sent text and identifier.
        /// </summary>
        public event EventHandler<WriteDisplayEventArgs> writeDisplaySuccessful;
        public event EventHandler<WriteDisplayEventArgs> writeDisplayFailed;

        #endregion


        #region Battery


        /// <summary>
        /// Enables or disables charging with one of two fixed commands; no event args are attached.
        /// </summary>
        public void ChangeBatteryChargeState(bool enabled)
        {
            if (enabled)
            {
                this.AddRequestToQueue(new Request("AT+PC_CHRG_EN\r\n", RequestType.ChangeBatteryChargeState));
            }
            else
            {
                this.AddRequestToQueue(new Request("AT+PC_CHRG_DE\r\n", RequestType.ChangeBatteryChargeState));
            }
        }

        /// <summary>
        /// Maps the three named BatteryCurrent values to their four-digit milliamp command. Every
        /// other value falls through to the 0100 command.
        /// </summary>
        public void ChangeBatteryCurrent(BatteryCurrent current)
        {
            if (current == BatteryCurrent.mA1500)
            {
                this.AddRequestToQueue(new Request("AT+PC_CHRG_USB=1500\r\n", RequestType.ChangeBatteryChargeCurrent));
            }
            else if (current == BatteryCurrent.mA0900)
            {
                this.AddRequestToQueue(new Request("AT+PC_CHRG_USB=0900\r\n", RequestType.ChangeBatteryChargeCurrent));
            }
            else if (current == BatteryCurrent.mA0500)
            {
                this.AddRequestToQueue(new Request("AT+PC_CHRG_USB=0500\r\n", RequestType.ChangeBatteryChargeCurrent));
            }
            else
            {
                this.AddRequestToQueue(new Request("AT+PC_CHRG_USB=0100\r\n", RequestType.ChangeBatteryChargeCurrent));
            }
        }

        public void GetBatteryVoltage()
        {
            GetBatteryVoltage(RequestPriority.Default);
        }

        /// <summary>
        /// Each battery query queues one fixed command with no event args, at the given priority;
        /// the parameterless overloads use RequestPriority.Default.
        /// </summary>
        public void GetBatteryVoltage(RequestPriority priority)
        {
            this.AddRequestToQueue(new Request("AT+PC_FUEL_VOLT\r\n", RequestType.GetBatteryVoltage), priority);
        }

        public void GetBatteryCapacity()
        {
            GetBatteryCapacity(RequestPriority.Default);
        }

        public void GetBatteryCapacity(RequestPriority priority)
        {
            this.AddRequestToQueue(new Request("AT+PC_FUEL_CAP\r\n", RequestType.GetBatteryCapacity), priority);
        }

        public void GetBatteryCurrent()
        {
            GetBatteryCurrent(RequestPriority.Default);
        }

        public void GetBatteryCurrent(RequestPriority priority)
        {
            this.AddRequestToQueue(new Request("AT+PC_FUEL_CUR\r\n", RequestType.GetBatteryCurrent), priority);
        }

        public void GetBatteryPercent()
        {
            GetBatteryPercent(RequestPriority.Default);
        }

        public void GetBatteryPercent(RequestPriority priority)
        {
            this.AddRequestToQueue(new Request("AT+PC_FUEL_PERCENT\r\n", RequestType.GetBatteryPercent), priority);
        }

        public void GetBatteryTimeRemaining()
        {
            GetBatteryTimeRemaining(RequestPriority.Default);
        }

        public void GetBatteryTimeRemaining(RequestPriority priority)
        {
            this.AddRequestToQueue(new Request("AT+PC_FUEL_REMAIN_TIME\r\n", RequestType.GetBatteryTimeRemaining), priority);
        }


        public void GetBatteryChargeState()
        {
            GetBatteryChargeState(RequestPriority.Default);
        }

        public void GetBatteryChargeState(RequestPriority priority)
        {
            // Both flags start null so ParseGetBatteryChargeStateAnswer can tell a reply with no
            // status line from a real answer.
            this.AddRequestToQueue(new Request("AT+PC_CHRG_EN?\r\n", RequestType.GetBatteryChargeState, new object[] { new GetBatteryChargeStateEventArgs() { ChargingEnabled = null, IsCharging = null } }), priority);
        }

        /// <summary>
        /// The failure event is untyped and carries no args; the success event carries the filled
        /// GetBatteryChargeStateEventArgs.
        /// </summary>
        public event EventHandler getBatteryChargeStateFailed;
        public event EventHandler<GetBatteryChargeStateEventArgs> getBatteryChargeStateSuccessful;

        private void ParseGetBatteryChargeStateAnswer(string line)
        {
            // Matches "+CHRG=" followed by two 0/1 digits anywhere in the line. In a match such as
            // "+CHRG=1/0", index 6 is the enable flag and index 8 the charging flag, giving
            // ChargingEnabled true and IsCharging false.
            Regex regex = new Regex(@"\+CHRG=[01]/[01]");
            Match match = regex.Match(line);
            if (match.Success)
            {
                (CurrentRequest.Parameters[0] as GetBatteryChargeStateEventArgs).ChargingEnabled = (match.Value[6] != '0');
                (CurrentRequest.Parameters[0] as GetBatteryChargeStateEventArgs).IsCharging = (match.Value[8] != '0');
            }
            // On OK the success event fires only if a status line earlier in the same reply set
            // IsCharging; otherwise the untyped failure event fires. Either way the exchange is
            // closed.
            if (line.Equals("OK"))
            {
                if ((CurrentRequest.Parameters[0] as GetBatteryChargeStateEventArgs).IsCharging.HasValue)
                {
                    TriggerEventInContext(getBatteryChargeStateSuccessful, CurrentRequest.Parameters[0] as GetBatteryChargeStateEventArgs);
                }
                else
                {
                    TriggerEventInGuiContext(getBatteryChargeStateFailed);
                }
                this.waitForConfirmation = RequestType.None;
                return;
            }
            // ERROR raises the untyped failure event whether or not a status line was parsed.
            if (line.StartsWith("ERROR"))
            {
                TriggerEventInGuiContext(getBatteryChargeStateFailed);
                this.waitForConfirmation = RequestType.None;
                return;
            }
        }

        #endregion


        #region SetWriteTagToMemoryState

        /// <summary>
        /// The two branches differ only in ON or OFF. The args record the requested value so
        /// success and failure handlers know what was asked.
        /// </summary>
        public void SetWriteTagToMemoryState(bool enabled)
        {
            if (enabled)
            {
                this.AddRequestToQueue(new Request("AT+MEM_Write=ON\r\n", RequestType.SetWriteTagToMemoryState, new object[] { new SetWriteTagToMemoryStateEventArgs() { Enable = enabled } }));
            }
            else
            {
                this.AddRequestToQueue(new Request("AT+MEM_Write=OFF\r\n", RequestType.SetWriteTagToMemoryState, new object[] { new SetWriteTagToMemoryStateEventArgs() { Enable = enabled } }));
            }
        }

        public event EventHandler<SetWriteTagToMemoryStateEventArgs> setWriteTagToMemoryStateFailed;
        public event EventHandler<SetWriteTagToMemoryStateEventArgs> setWriteTagToMemoryStateSuccessful;

        /// <summary>
        /// The args passed to both events are the ones queued, so they show the requested state,
        /// not a value read back from the reader.
        /// </summary>
        private void ParseSetWriteTagToMemoryStateAnswer(string line)
        {
            if (line.Equals("OK"))
            {
                TriggerEventInContext(setWriteTagToMemoryStateSuccessful, CurrentRequest.Parameters[0] as SetWriteTagToMemoryStateEventArgs);
                this.waitForConfirmation = RequestType.None;
                return;
            }
            if (line.StartsWith("ERROR"))
            {
                TriggerEventInContext(setWriteTagToMemoryStateFailed, CurrentRequest.Parameters[0] as SetWriteTagToMemoryStateEventArgs);
                this.waitForConfirmation = RequestType.None;
                return;
            }
        }

        #endregion


        #region GetWriteTagToMemoryState

        public void GetWriteTagToMemoryState()
        {
            // Enable starts null so the parser can tell whether a state line arrived before OK.
            this.AddRequestToQueue(new Request("AT+MEM_Write?\r\n", RequestType.GetWriteTagToMemoryState, new object[] { new GetWriteTagToMemoryStateEventArgs() { Enable = null } }));
        }

        public event EventHandler getWriteTagToMemoryStateFailed;
        public event EventHandler<GetWriteTagToMemoryStateEventArgs> getWriteTagToMemoryStateSuccessful;

        private void ParseGetWriteTagToMemoryStateAnswer(string line)
        {
            // Only the exact lines "+MEM_Write=ON" and "+MEM_Write=OFF" set the state; any other
            // line leaves it unchanged.
            if (line == "+MEM_Write=ON")
            {
                (CurrentRequest.Parameters[0] as GetWriteTagToMemoryStateEventArgs).Enable = true;
            }
            else if (line == "+MEM_Write=OFF")
            {
                (CurrentRequest.Parameters[0] as GetWriteTagToMemoryStateEventArgs).Enable = false;
            }
            // An OK with no state set raises no event and leaves waitForConfirmation unchanged. An
            // ERROR raises the failure event, which carries no args.
            if (line.Equals("OK"))
            {
                if ((CurrentRequest.Parameters[0] as GetWriteTagToMemoryStateEventArgs).Enable.HasValue)
                {
                    TriggerEventInContext(getWriteTagToMemoryStateSuccessful, CurrentRequest.Parameters[0] as GetWriteTagToMemoryStateEventArgs);
                    this.waitForConfirmation = RequestType.None;
                }

            }
            else if (line.StartsWith("ERROR"))
            {
                TriggerEventInGuiContext(getWriteTagToMemoryStateFailed);
                this.waitForConfirmation = RequestType.None;
            }
        }

        #endregion


        #region ReadTagFromMemory
        /// <summary>
        /// Requests a package of entries from the reader memory.
        /// </summary>
        /// <param name="index">position of first element to read</param>
        /// <param name="count">length of package to read</param>
        private void ReadTagFromMemory(uint index, uint count)
        {
            // Requests count entries from index with one "AT+MEM_Read,<index>,<count>" command.
            // The args keep index and count for the events raised by ParseReadTagFromMemoryAnswer.
            this.AddRequestToQueue(new Request("AT+MEM_Read," + index + "," + count + "\r\n", RequestType.ReadTagFromMemory,
                new object[] { new ReadTagFromMemoryEventArgs() { Index = index, Count = count } }));
        }

        public event EventHandler<ReadTagFromMemoryEventArgs> readTagFromMemoryFailed;
        public event EventHandler<ReadTagFromMemoryEventArgs> readTagFromMemorySuccessful;

        /// <summary>
        /// Acts only on the terminal line. Entry lines are not collected here, so handlers get the
        /// args exactly as they were queued.
        /// </summary>
        private void ParseReadTagFromMemoryAnswer(string line)
        {
            if (line.Equals("OK"))
            {
                TriggerEventInContext(readTagFromMemorySuccessful, CurrentRequest.Parameters[0] as ReadTagFromMemoryEventArgs);
                this.waitForConfirmation = RequestType.None;
            }
            else if (line.StartsWith("ERROR"))
            {
                TriggerEventInContext(readTagFromMemoryFailed, CurrentRequest.Parameters[0] as ReadTagFromMemoryEventArgs);
                this.waitForConfirmation = RequestType.None;
            }
        }
        #endregion


        #region ReadAllTagsFromMemory

        /// <summary>
        /// Starts reading the whole tag store at index 0 with the default priority and no caller
        /// object.
        /// </summary>
        public void ReadAllTagsFromMemory(uint batchSize)
        {
            ReadAllTagsFromMemory(batchSize, null);
        }

        public void ReadAllTagsFromMemory(uint batchSize, object obj)
        {

            // The new args hold the loop's running state. CurrentIndex is the start of the batch
            // in flight, LastBatchSize counts the entries parsed for it, Result gathers entries
            // across all batches, and Obj is passed back unchanged.
            this.AddRequestToQueue(new Request(
                "AT+MEM_Read,0," + batchSize + "\r\n",
                RequestType.ReadAllTagsFromMemory,
                new object[] {
                    new ReadAllTagsFromMemoryEventArgs()
                    {
                        BatchSize = batchSize,
                        CurrentIndex = 0,
                        LastBatchSize = 0,
                        Result = new List<string>(),
                        Obj = obj
                    }
                }));
        }

        /// <summary>
        /// Queues the next batch with the same args object, so Result keeps growing. This
        /// continuation uses RequestPriority.High rather than the default.
        /// </summary>
        private void ReadAllTagsFromMemory(ReadAllTagsFromMemoryEventArgs args)
        {

            this.AddRequestToQueue(new Request(
                "AT+MEM_Read," + args.CurrentIndex + "," + args.BatchSize + "\r\n",
                RequestType.ReadAllTagsFromMemory,
                new object[] { args }), RequestPriority.High);
        }

        public event EventHandler<ReadAllTagsFromMemoryEventArgs> readAllTagsFromMemoryFailed;
        public event EventHandler<ReadAllTagsFromMemoryEventArgs> readAllTagsFromMemorySuccessful;


        /// <summary>
        /// Entry lines have the form "+MEMENTRY,&lt;index&gt;,&lt;length&gt;:&lt;data&gt;". The
        /// prefix is 10 characters, so the text from position 10 on is matched with the class's
        /// parseReadAllTagsFromMemoryAnswerRegex.
        /// </summary>
        private void ParseReadAllTagsFromMemoryAnswer(string line)
        {
            if (line.StartsWith("+MEMENTRY,") && line.Length > 10)
            {
            	Match match = parseReadAllTagsFromMemoryAnswerRegex.Match(line.Substring(10));
                if (match.Success)
                {
                    try
                    {
                        // The index is converted only so that a non-numeric index throws and the
                        // entry is skipped by the empty catch; its value is not kept.
                        Convert.ToInt32(match.Value.Substring(0, match.Value.IndexOf(',')));
                        // The length is the text between the first comma and the colon. For
                        // "3,5:hello" the comma is at 1 and the colon at 3, so length is 5 and the
                        // data is Substring(4, 5) = "hello".
                        int length = Convert.ToInt32(match.Value.Substring(match.Value.IndexOf(',') + 1, match.Value.IndexOf(':') - (match.Value.IndexOf(',') + 1)));
                        // Only a stored entry raises LastBatchSize. An entry that fails to parse
                        // or to cut is dropped by the empty catch and is not counted.
                        if (match.Value.Length >= match.Value.IndexOf(':') + length)
                        {
                            (CurrentRequest.Parameters[0] as ReadAllTagsFromMemoryEventArgs).Result.Add(match.Value.Substring(match.Value.IndexOf(':') + 1, length));
                            (CurrentRequest.Parameters[0] as ReadAllTagsFromMemoryEventArgs).LastBatchSize++;
                        }
                    }
                    catch { }
                }
            }
            if (line.Equals("OK"))
            {
                // A full batch, where LastBatchSize equals BatchSize, means more may follow: the
                // counter resets, CurrentIndex moves on by BatchSize and the next batch is queued.
                // A shorter batch ends the loop with success. With BatchSize 10 and 25 entries,
                // batches at 0, 10 and 20 give 10, 10 and 5, and success carries 25. With exactly
                // 20, a request at 20 returns none and ends the loop.
                if ((CurrentRequest.Parameters[0] as ReadAllTagsFromMemoryEventArgs).BatchSize == (CurrentRequest.Parameters[0] as ReadAllTagsFromMemoryEventArgs).LastBatchSize)
                {
                    (CurrentRequest.Parameters[0] as ReadAllTagsFromMemoryEventArgs).LastBatchSize = 0;
                    (CurrentRequest.Parameters[0] as ReadAllTagsFromMemoryEventArgs).CurrentIndex += (CurrentRequest.Parameters[0] as ReadAllTagsFromMemoryEventArgs).BatchSize;
                    ReadAllTagsFromMemory(CurrentRequest.Parameters[0] as ReadAllTagsFromMemoryEventArgs);
                    this.waitForConfirmation = RequestType.None;
                }
                else
                {
                    TriggerEventInContext(readAllTagsFromMemorySuccessful, CurrentRequest.Parameters[0] as ReadAllTagsFromMemoryEventArgs);
                    this.waitForConfirmation = RequestType.None;
                }
                return;
            }
            // An ERROR in any batch raises the failure event with the args as they stand, so
            // Result keeps every entry gathered before it.
            if (line.StartsWith("ERROR"))
            {
                TriggerEventInContext(readAllTagsFromMemoryFailed, CurrentRequest.Parameters[0] as ReadAllTagsFromMemoryEventArgs);
                this.waitForConfirmation = RequestType.None;
                return;
            }
        }
        #endregion


        #region ClearReaderMemory
        public void ClearReaderMemory()
        {
            // Takes no arguments; the outcome is reported through untyped events with no args.
            this.AddRequestToQueue(new Request("AT+MEM_Clear\r\n", RequestType.ClearReaderMemory));
        }

        public event EventHandler clearReaderMemoryFailed;
        public event EventHandler clearReaderMemorySuccessful;

        private void ParseClearReaderMemoryAnswer(string line)
        {
            if (line.Equals("OK"))
            {
                TriggerEventInGuiContext(clearReaderMemorySuccessful);
                this.waitForConfirmation = RequestType.None;
                return;
            }
            if (line.StartsWith("ERROR"))
            {
                TriggerEventInGuiContext(clearReaderMemoryFailed);
                this.waitForConfirmation = RequestType.None;
                return;
            }
        }
        #endregion


        #region GetReaderMemorySize

        public void GetReaderMemorySize()
        {
            GetReaderMemorySize(RequestPriority.Default);
        }

        public void GetReaderMemorySize(RequestPriority priority)
        {
            // Both sizes start null; success requires a "+MEM=" line to set the total.
            this.AddRequestToQueue(new Request("AT+MEM?\r\n", RequestType.GetReaderMemorySize, new object[] { new GetReaderMemorySizeEventArgs() { InternalMemoryUsed = null, InternalMemoryTotal = null } }), priority);
        }

        public event EventHandler getReaderMemorySizeFailed;
        public event EventHandler<GetReaderMemorySizeEventArgs> getReaderMemorySizeSuccessful;

        private void ParseGetReaderMemorySizeAnswer(string line)
        {
            if (line.StartsWith("+MEM="))
            {
                // For "+MEM=120/4096" the used part is Substring(5, slash − 5) = "120" and the
                // total is the text after the slash, "4096". A number too large for Int32 makes
                // Convert throw, and both values are reset to null.
                Regex regex = new Regex(@"\+MEM=\d+/\d+");
                Match match = regex.Match(line);
                if (match.Success)
                {
                    try
                    {
                        (CurrentRequest.Parameters[0] as GetReaderMemorySizeEventArgs).InternalMemoryUsed = Convert.ToInt32(match.Value.Substring(5, match.Value.IndexOf('/') - 5));
                        (CurrentRequest.Parameters[0] as GetReaderMemorySizeEventArgs).InternalMemoryTotal = Convert.ToInt32(match.Value.Substring(match.Value.IndexOf('/') + 1));
                    }
                    catch
                    {
                        (CurrentRequest.Parameters[0] as GetReaderMemorySizeEventArgs).InternalMemoryUsed = null;
                        (CurrentRequest.Parameters[0] as GetReaderMemorySizeEventArgs).InternalMemoryTotal = null;
                    }
                }
            }
            // An OK without a parsed total raises nothing and leaves waitForConfirmation
            // unchanged. An ERROR raises the untyped failure event.
            if (line.Equals("OK"))
            {
                if ((CurrentRequest.Parameters[0] as GetReaderMemorySizeEventArgs).InternalMemoryTotal != null)
                {
                    TriggerEventInContext(getReaderMemorySizeSuccessful, CurrentRequest.Parameters[0] as GetReaderMemorySizeEventArgs);
                    this.waitForConfirmation = RequestType.None;
                }


            }
            else if (line.StartsWith("ERROR"))
            {
                TriggerEventInGuiContext(getReaderMemorySizeFailed);
                this.waitForConfirmation = RequestType.None;
            }
        }

        #endregion


        #region SetWriteTagToMemoryMode

        public void SetWriteTagToMemoryMode(WriteTagToMemoryMode mode)
        {
            // The command carries the enum's integer value after "AT+MEM_Mode=". The args keep the
            // requested mode for both events.
            this.AddRequestToQueue(new Request("AT+MEM_Mode=" + ((int)mode).ToString() + "\r\n", RequestType.SetWriteTagToMemoryMode, new object[] { new SetWriteTagToMemoryModeEventArgs() { Mode = mode } }));
        }

        public event EventHandler<SetWriteTagToMemoryModeEventArgs> setWriteTagToMemoryModeFailed;
        public event EventHandler<SetWriteTagToMemoryModeEventArgs> setWriteTagToMemoryModeSuccessful;

        private void ParseSetWriteTagToMemoryModeAnswer(string line)
        {
            if (line.Equals("OK"))
            {
                TriggerEventInContext(setWriteTagToMemoryModeSuccessful, CurrentRequest.Parameters[0] as SetWriteTagToMemoryModeEventArgs);
                this.waitForConfirmation = RequestType.None;
                return;
            }
            if (line.StartsWith("ERROR"))
            {
                TriggerEventInContext(setWriteTagToMemoryModeFailed, CurrentRequest.Parameters[0] as SetWriteTagToMemoryModeEventArgs);
                this.waitForConfirmation = RequestType.None;
                return;
            }
        }

        #endregion


        #region GetWriteTagToMemoryMode

        public void GetWriteTagToMemoryMode()
        {
            this.AddRequestToQueue(new Request("AT+MEM_Mode?\r\n", RequestType.GetWriteTagToMemoryMode, new object[] { new GetWriteTagToMemoryModeEventArgs() { Mode = null } }));
        }

        public event EventHandler getWriteTagToMemoryModeFailed;
        public event EventHandler<GetWriteTagToMemoryModeEventArgs> getWriteTagToMemoryModeSuccessful;

        private void ParseGetWriteTagToMemoryModeAnswer(string line)
        {
            // Only "+MEMMODE=1" and "+MEMMODE=2" map to a mode, discard and ringBuffer
            // respectively; any other line leaves Mode unchanged.
            if (line == "+MEMMODE=1")
            {
                (CurrentRequest.Parameters[0] as GetWriteTagToMemoryModeEventArgs).Mode = WriteTagToMemoryMode.discard;
            }
            else if (line == "+MEMMODE=2")
            {
                (CurrentRequest.Parameters[0] as GetWriteTagToMemoryModeEventArgs).Mode = WriteTagToMemoryMode.ringBuffer;
            }

            // An OK without a recognised mode raises no event and leaves waitForConfirmation
            // unchanged; ERROR raises the untyped failure event.
            if (line.Equals("OK"))
            {
                if ((CurrentRequest.Parameters[0] as GetWriteTagToMemoryModeEventArgs).Mode != null)
                {
                    TriggerEventInContext(getWriteTagToMemoryModeSuccessful, CurrentRequest.Parameters[0] as GetWriteTagToMemoryModeEventArgs);
                    this.waitForConfirmation = RequestType.None;
                }

            }
            else if (line.StartsWith("ERROR"))
            {
                TriggerEventInGuiContext(getWriteTagToMemoryModeFailed);
                this.waitForConfirmation = RequestType.None;
            }
        }

        #endregion


        #region SetWritePrepare

        /// <summary>
        /// Returns false and queues nothing for null or empty content. Otherwise it queues
        /// "AT+Write_Prepare,&lt;index&gt;,&lt;length&gt;\r&lt;content&gt;" with no trailing line
        /// break, where length counts the string's characters: index 2 and "abc" give
        /// "AT+Write_Prepare,2,3\rabc". True means only that the request was queued.
        /// </summary>
        public bool SetWritePrepare(uint index, string content, object identifier)
        {
            if (String.IsNullOrEmpty(content))
            {
                return false;
            }

            this.AddRequestToQueue(new Request(
                "AT+Write_Prepare," + index + "," + content.Length.ToString() + "\r" + content,
                RequestType.SetWritePrepare,
                new object[] { new SetWritePrepareEventArgs() { Content = content, Index = index, Identifier = identifier } }));
            return true;
        }

        public event EventHandler<SetWritePrepareEventArgs> setWritePrepareFailed;
        public event EventHandler<SetWritePrepareEventArgs> setWritePrepareSuccessful;

        /// <summary>
        /// Both events carry the args queued by SetWritePrepare, so handlers get the index, content
        /// and identifier that were sent.
        /// </summary>
        private void ParseSetWritePrepareAnswer(string line)
        {
            if (line.Equals("OK"))
            {
                TriggerEventInContext<SetWritePrepareEventArgs>(setWritePrepareSuccessful, CurrentRequest.Parameters[0] as SetWritePrepareEventArgs);
                this.waitForConfirmation = RequestType.None;
                return;
            }
            if (line.StartsWith("ERROR"))
            {
                TriggerEventInContext(setWritePrepareFailed, CurrentRequest.Parameters[0] as SetWritePrepareEventArgs);
                this.waitForConfirmation = RequestType.None;
                return;
            }
        }
        #endregion


        #region GetWritePrepare

        public void GetWritePrepare(object identifier)
        {
            // Content starts null and serves as the success signal once a data line has been
            // parsed.
            this.AddRequestToQueue(new Request(
                "AT+Write_Prepare?\r\n",
                RequestType.GetWritePrepare,
                    new object[] { new GetWritePrepareEventArgs() { Content = null, Index = 0, Identifier = identifier } }));
        }

        public event EventHandler<GetWritePrepareEventArgs> getWritePrepareFailed;
        public event EventHandler<GetWritePrepareEventArgs> getWritePrepareSuccessful;

        private void ParseGetWritePrepareAnswer(string line)
        {
            // The "+PREPAREDDATA," prefix is 14 characters; the remainder has the form
            // "<index>,<length>:<data>".
            if (line.StartsWith("+PREPAREDDATA,") && line.Length > 14)
            {
                // Singleline lets the data part match across line breaks inside the received text.
                Regex regex = new Regex(@"\d+,\d+:.*", RegexOptions.Singleline);
                Match match = regex.Match(line.Substring(14));
                if (match.Success)
                {
                    try
                    {
                        // For "3,5:hello" the index is 3 and the length is 5 from between the
                        // comma and the colon, so Content becomes Substring(4, 5) = "hello".
                        int index = Convert.ToInt32(match.Value.Substring(0, match.Value.IndexOf(',')));
                        int length = Convert.ToInt32(match.Value.Substring(match.Value.IndexOf(',') + 1, match.Value.IndexOf(':') - (match.Value.IndexOf(',') + 1)));
                        // Values are stored only when this check passes. A conversion or cut
                        // failure is swallowed by the empty catch and leaves Content null.
                        if (match.Value.Length >= match.Value.IndexOf(':') + length)
                        {
                            (CurrentRequest.Parameters[0] as GetWritePrepareEventArgs).Index = Convert.ToUInt32(index);
                            (CurrentRequest.Parameters[0] as GetWritePrepareEventArgs).Content = match.Value.Substring(match.Value.IndexOf(':') + 1, length);
                        }
                    }
                    catch { }
                }
            }
            // An OK without parsed data raises nothing and leaves waitForConfirmation unchanged.
            // An ERROR raises the failure event with args holding the identifier.
            if (line.Equals("OK"))
            {
                if ((CurrentRequest.Parameters[0] as GetWritePrepareEventArgs).Content != null)
                {
                    TriggerEventInContext<GetWritePrepareEventArgs>(getWritePrepareSuccessful, CurrentRequest.Parameters[0] as GetWritePrepareEventArgs);
                    this.waitForConfirmation = RequestType.None;
                }
            }
            else if (line.StartsWith("ERROR"))
            {
                TriggerEventInContext(getWritePrepareFailed, CurrentRequest.Parameters[0] as GetWritePrepareEventArgs);
                this.waitForConfirmation = RequestType.None;
            }
        }
        #endregion


        #region ClearWritePrepare

        public void ClearWritePrepare(object identifier)
        {
            // Clears the prepared buffer with a fixed command; the args only carry the identifier
            // back to the handlers.
            this.AddRequestToQueue(new Request("AT+Write_Prepare,Clear\r\n", RequestType.ClearWritePrepare, new object[] { new ClearWritePrepareEventArgs() { Identifier = identifier } }));
        }

        public event EventHandler<ClearWritePrepareEventArgs> clearWritePrepareFailed;
        public event EventHandler<ClearWritePrepareEventArgs> clearWritePrepareSuccessful;

        private void ParseClearWritePrepareAnswer(string line)
        {
            if (line.Equals("OK"))
            {
                TriggerEventInContext(clearWritePrepareSuccessful, CurrentRequest.Parameters[0] as ClearWritePrepareEventArgs);
                this.waitForConfirmation = RequestType.None;
                return;
            }
            if (line.StartsWith("ERROR"))
            {
                TriggerEventInContext(clearWritePrepareFailed, CurrentRequest.Parameters[0] as ClearWritePrepareEventArgs);
                this.waitForConfirmation = RequestType.None;
                return;
            }
        }
        #endregion


        #region WritePrepare

        public void WritePrepare()
        {
            // Sends "AT+Write!" to carry out the prepared write. No args are attached, and the
            // outcome comes through untyped events.
            this.AddRequestToQueue(new Request("AT+Write!\r\n", RequestType.WritePrepare));
        }

        public event EventHandler writePrepareFailed;
        public event EventHandler writePrepareSuccessful;

        private void ParseWritePrepareAnswer(string line)
        {
            if (line.Equals("OK"))
            {
                TriggerEventInGuiContext(writePrepareSuccessful);
                this.waitForConfirmation = RequestType.None;
                return;
            }
            if (line.StartsWith("ERROR"))
            {
                TriggerEventInGuiContext(writePrepareFailed);
                this.waitForConfirmation = RequestType.None;
                return;
            }
        }
        #endregion

        #region GetDeviceTime
        public void GetDeviceTime()
        {
            // Uses the default priority and no identifier.
            GetDeviceTime(RequestPriority.Default, null);
        }
        public void GetDeviceTime(RequestPriority priority)
        {
            GetDeviceTime(priority, null);
        }
        public void GetDeviceTime(RequestPriority priority, object identifier)
        {
            // The identifier goes both into the args and into the Request. Time starts null so the
            // parser can tell whether a time line was read.
            this.AddRequestToQueue(new Request("AT+TIME?\r\n", RequestType.GetDeviceTime, new object[] { new GetDeviceTimeEventArgs() { Time = null, Identifier = identifier } }, identifier), priority);
        }

        public event EventHandler<GetDeviceTimeEventArgs> getDeviceTimeFailed;
        public event EventHandler<GetDeviceTimeEventArgs> getDeviceTimeSuccessful;

        private void ParseGetDeviceTimeAnswer(string line)
        {
            if (line.StartsWith("+TIME="))
            {
                // DateTime.Parse reads the text after "+TIME=" using the current culture's
                // formats. Unparsable text sets Time back to null.
                try
                {
                    (CurrentRequest.Parameters[0] as GetDeviceTimeEventArgs).Time = DateTime.Parse(line.Substring(6));
                }
                catch
                {
                    (CurrentRequest.Parameters[0] as GetDeviceTimeEventArgs).Time = null;
                }
            }
            // Unlike the other queries, an OK always closes the exchange. With a parsed time the
            // success event fires; otherwise the failure event fires with args whose Time is null.
            if (line.Equals("OK"))
            {
                if ((CurrentRequest.Parameters[0] as GetDeviceTimeEventArgs).Time != null)
                {
                    TriggerEventInContext(getDeviceTimeSuccessful, CurrentRequest.Parameters[0] as GetDeviceTimeEventArgs);
                }
                else
                {
                    TriggerEventInContext(getDeviceTimeFailed, CurrentRequest.Parameters[0] as GetDeviceTimeEventArgs);
                }
                this.waitForConfirmation = RequestType.None;
            }
            else if (line.StartsWith("ERROR"))
            {
                TriggerEventInContext(getDeviceTimeFailed, CurrentRequest.Parameters[0] as GetDeviceTimeEventArgs);
                this.waitForConfirmation = RequestType.None;
            }
        }
        #endregion

    }
}
