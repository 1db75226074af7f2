/*
 * Converts public calls on the RFID reader into Request objects placed on the reader's queue
 * through AddRequestToQueue, and parses the answer lines that come back for several request types.
 * The answer parsers share waitForConfirmation: they set it back to RequestType.None when the
 * closing line of an answer arrives, and they report the outcome through success or failure
 * events. The tag list is changed and read under a lock on tagList, taking demoModeLock second
 * where both are needed, and callers and event handlers only ever receive clones of tags. A
 * firmware update sends the image in framed packets of up to four bytes, indexed by
 * CurrentUpdatePacket. Scan modes, register contents and tag memory are held in properties, each
 * with its own lock object and a private setter.
 */
namespace ReaderManagement
{
    using FTD2XX_NET;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO.Ports;
    using System.ServiceProcess;
    using System.Threading;
    using System.Xml.Serialization;

    public partial class RfidReader
    {
        #region battery and TRF answer parsing

        /// <summary>
        /// Handles one answer line for the battery-capacity query. A "+PC_FUEL_CAP=" line carries
        /// the value and raises the success event. "OK" only releases waitForConfirmation. "ERROR"
        /// raises the failure event and then releases it. Any other line is ignored.
        /// </summary>
        private void ParseGetBatteryCapacityAnswer(string answer)
        {
            if (answer.Equals("OK"))
            {
                // success is transmitted via event

                this.waitForConfirmation = RequestType.None;
            }
            else if (answer.StartsWith("ERROR"))
            {
                // fail is transmitted via event

                this.OnGetBatteryCapacityFailed();

                this.waitForConfirmation = RequestType.None;
            }
            else if (answer.StartsWith("+PC_FUEL_CAP=") && (answer.Length > 13))
            {
                try
                {
                    // The prefix is 13 characters, so "+PC_FUEL_CAP=1200" yields 1200, and the
                    // length check guarantees at least one character after it. If the tail is not
                    // numeric, Convert throws and the empty catch drops the line: no event is
                    // raised and the request keeps waiting for OK or ERROR.
                    int capacity = Convert.ToInt32(answer.Substring(13));

                    this.OnGetBatteryCapacitySuccessful(new IntegerEventArgs(capacity));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Uses the same line handling as the capacity parser, applied to the remaining-time query.
        /// Only the value line raises the success event.
        /// </summary>
        private void ParseGetBatteryTimeRemainingAnswer(string answer)
        {
            if (answer.Equals("OK"))
            {
                // success is transmitted via event

                this.waitForConfirmation = RequestType.None;
            }
            else if (answer.StartsWith("ERROR"))
            {
                // fail is transmitted via event

                this.OnGetBatteryTimeRemainingFailed();

                this.waitForConfirmation = RequestType.None;
            }
            else if (answer.StartsWith("+PC_FUEL_REMAIN_TIME=") && (answer.Length > 21))
            {
                try
                {
                    // The prefix is 21 characters, so "+PC_FUEL_REMAIN_TIME=95" yields 95. A
                    // non-numeric value is dropped silently by the empty catch.
                    int timeRemaining = Convert.ToInt32(answer.Substring(21));

                    this.OnGetBatteryTimeRemainingSuccessful(new IntegerEventArgs(timeRemaining));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Uses the same line handling as the capacity parser, applied to the battery-percent
        /// query.
        /// </summary>
        private void ParseGetBatteryPercentAnswer(string answer)
        {
            if (answer.Equals("OK"))
            {
                // success is transmitted via event

                this.waitForConfirmation = RequestType.None;
            }
            else if (answer.StartsWith("ERROR"))
            {
                // fail is transmitted via event

                this.OnGetBatteryPercentFailed();

                this.waitForConfirmation = RequestType.None;
            }
            else if (answer.StartsWith("+PC_FUEL_PERCENT=") && (answer.Length > 17))
            {
                try
                {
                    // The prefix is 17 characters, so "+PC_FUEL_PERCENT=80" yields 80. A
                    // non-numeric tail is ignored and the request stays open until OK or ERROR
                    // arrives.
                    int percent = Convert.ToInt32(answer.Substring(17));

                    this.OnGetBatteryPercentSuccessful(new IntegerEventArgs(percent));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The TRF standby command has no value line. OK raises the success event and ERROR raises
        /// the failure event, and both release waitForConfirmation.
        /// </summary>
        private void ParseTrfStandbyAnswer(string answer)
        {
            if (answer.Equals("OK"))
            {
                this.OnTrfStandbySuccessful();

                this.waitForConfirmation = RequestType.None;
            }
            else if (answer.StartsWith("ERROR"))
            {
                // fail is transmitted via event

                this.OnTrfStandbyFailed();

                this.waitForConfirmation = RequestType.None;
            }
        }

        /// <summary>
        /// Follows the same OK/ERROR handling as the standby parser, applied to the wake-up
        /// command.
        /// </summary>
        private void ParseTrfWakeUpAnswer(string answer)
        {
            if (answer.Equals("OK"))
            {
                this.OnTrfWakeUpSuccessful();

                this.waitForConfirmation = RequestType.None;
            }
            else if (answer.StartsWith("ERROR"))
            {
                // fail is transmitted via event

                this.OnTrfWakeUpFailed();

                this.waitForConfirmation = RequestType.None;
            }
        }

        #endregion battery and TRF answer parsing

        #region EMVCo and signing answer parsing

        /// <summary>
        /// Runs the EMVCo test as a sequence of steps chosen by emvCoTestState: select, then one or
        /// more transceive rounds, then deselect. Each step queues the next request with
        /// RequestPriority.High. A failure inside the transceive step is not reported on the spot.
        /// It is recorded in emvCoTestHasFailed and emvCoErrorMessage, and the deselect step raises
        /// the single final event.
        /// </summary>
        private void ParseEmvCoTestAnswer(string answer)
        {
            switch (this.emvCoTestState)
            {
                // Step 0 handles the select answer. OK clears any failure left from an earlier run
                // and queues the first transceive with a fixed command. ERROR ends the test with
                // "Select" and queues nothing more.
                case 0:
                    if (answer.Equals("OK"))
                    {
                        this.emvCoTestHasFailed = false;

                        this.AddRequestToQueue(new Request("AT+Transceive,00a4040000E325041592E5359532E444446303100\r\n", RequestType.EMVcoTest), RfidReader.RequestPriority.High);

                        this.waitForConfirmation = RequestType.None;
                    }
                    else if (answer.StartsWith("ERROR"))
                    {
                        // fail is transmitted via event

                        this.OnEmvCoTestFailed(new StringEventArgs("Select"));

                        this.waitForConfirmation = RequestType.None;
                    }

                    break;

                // Step 1 stores the "+TRANSCEIVE=" data line and then evaluates it when the
                // following OK arrives. Every failure path records "Transceive" and still queues
                // the deselect, so the sequence always reaches step 2.
                case 1:
                    if (answer.Equals("OK"))
                    {
                        // A length under 16 means the payload after the 12-character prefix is
                        // shorter than the 4-character status word. This also covers an OK that
                        // arrives with no data line, because the buffer is then still empty.
                        if (this.emvCoTestMessage.Length < 16)
                        {
                            this.emvCoTestHasFailed = true;
                            this.emvCoErrorMessage = "Transceive";

                            // deselect directly

                            this.AddRequestToQueue(new Request("AT+Deselect\r\n", RequestType.EMVcoTest), RfidReader.RequestPriority.High);
                        }
                        else
                        {
                            // first 12 chars are "+TRANSCEIVE="

                            var returnString = this.emvCoTestMessage.Substring(12);

                            // The status word is the last four hex characters of the payload. Only
                            // "9000" lets the sequence continue.
                            if (returnString.EndsWith("9000"))
                            {
                                // A payload that contains this fixed hex sequence ends the loop.
                                // The test moves to deselect without recording a failure.
                                if (returnString.Contains("454F5420436F6D6D616E64"))
                                {
                                    // was NOT on our emv test array -> finished

                                    this.AddRequestToQueue(new Request("AT+Deselect\r\n", RequestType.EMVcoTest), RfidReader.RequestPriority.High);
                                }
                                else
                                {
                                    // In every other case the payload, minus its status word, is
                                    // sent back as the next transceive command. For example, the
                                    // payload "6F1A9000" queues "AT+Transceive,6F1A". A bare
                                    // "9000" leaves nothing to send, so it counts as a failure.
                                    if (returnString.Length > 4)
                                    {
                                        // answer without 9000 -> next request

                                        this.AddRequestToQueue(new Request("AT+Transceive," + returnString.Substring(0, returnString.Length - 4) + "\r\n", RequestType.EMVcoTest), RfidReader.RequestPriority.High);
                                    }
                                    else
                                    {
                                        this.emvCoTestHasFailed = true;
                                        this.emvCoErrorMessage = "Transceive";

                                        // deselect directly

                                        this.AddRequestToQueue(new Request("AT+Deselect\r\n", RequestType.EMVcoTest), RfidReader.RequestPriority.High);
                                    }
                                }
                            }
                            else
                            {
                                this.emvCoTestHasFailed = true;
                                this.emvCoErrorMessage = "Transceive";

                                // deselect directly

                                this.AddRequestToQueue(new Request("AT+Deselect\r\n", RequestType.EMVcoTest), RfidReader.RequestPriority.High);
                            }
                        }

                        // The buffer is emptied after each evaluated round, so the next round's
                        // length check only sees that round's data line.
                        this.emvCoTestMessage = "";

                        this.waitForConfirmation = RequestType.None;
                    }
                    else if (answer.StartsWith("+TRANSCEIVE="))
                    {
                        // was next part of the answer

                        this.emvCoTestMessage = answer;
                    }
                    else if (answer.StartsWith("ERROR"))
                    {
                        // The buffer is cleared on ERROR as well, so no partial answer carries
                        // over into a later run.
                        this.emvCoTestMessage = "";
                        this.emvCoTestHasFailed = true;
                        this.emvCoErrorMessage = "Transceive";

                        // deselect directly

                        this.AddRequestToQueue(new Request("AT+Deselect\r\n", RequestType.EMVcoTest), RfidReader.RequestPriority.High);

                        this.waitForConfirmation = RequestType.None;
                    }

                    break;

                // Step 2 handles the deselect answer. OK reports the outcome stored during the
                // transceive rounds. A deselect ERROR reports "Deselect" no matter how the earlier
                // steps went.
                case 2:
                    if (answer.Equals("OK"))
                    {
                        if (this.emvCoTestHasFailed)
                        {
                            // error is transmitted via event

                            this.OnEmvCoTestFailed(new StringEventArgs(this.emvCoErrorMessage));
                        }
                        else
                        {
                            // success is transmitted via event

                            this.OnEmvCoTestSuccessful();
                        }

                        this.waitForConfirmation = RequestType.None;
                    }
                    else if (answer.StartsWith("ERROR"))
                    {
                        // error is transmitted via event

                        this.OnEmvCoTestFailed(new StringEventArgs("Deselect"));

                        this.waitForConfirmation = RequestType.None;
                    }

                    break;
            }
        }

        /// <summary>
        /// OK raises the success event. ERROR raises the failure event with an empty message. Both
        /// release waitForConfirmation.
        /// </summary>
        private void ParseSetSigningKeyAnswer(string answer)
        {
            if (answer.Equals("OK"))
            {
                this.OnSetSigningKeySuccessful();

                this.waitForConfirmation = RequestType.None;
            }
            else if (answer.StartsWith("ERROR"))
            {
                // fail is transmitted via event

                this.OnSetSigningKeyFailed(new StringEventArgs(""));

                this.waitForConfirmation = RequestType.None;
            }
        }

        /// <summary>
        /// A successful answer is a single line of the form "+UID=&lt;uid&gt;, signed". The UID is
        /// the text between the 5-character prefix and the first comma, so "+UID=E0040150, signed"
        /// yields "E0040150". On ERROR, the text after the first six characters is passed on:
        /// "ERROR 12" gives "12", and a bare "ERROR" gives an empty string.
        /// </summary>
        private void ParseSignTransponderAnswer(string answer)
        {
            if (answer.StartsWith("+UID=") && answer.EndsWith(", signed"))
            {
                this.OnSignTransponderSuccessful(new StringEventArgs(answer.Substring(5, answer.IndexOf(',') - 5)));

                this.waitForConfirmation = RequestType.None;
            }
            else if (answer.StartsWith("ERROR"))
            {
                this.OnSignTransponderFailed(new StringEventArgs(answer.Length > 6 ? answer.Substring(6) : ""));

                this.waitForConfirmation = RequestType.None;
            }
        }

        /// <summary>
        /// Uses the same parsing as the signing answer, except that the success line must end with
        /// ", verified".
        /// </summary>
        private void ParseVerifyTransponderAnswer(string answer)
        {
            if (answer.StartsWith("+UID=") && answer.EndsWith(", verified"))
            {
                this.OnVerifyTransponderSuccessful(new StringEventArgs(answer.Substring(5, answer.IndexOf(',') - 5)));

                this.waitForConfirmation = RequestType.None;
            }
            else if (answer.StartsWith("ERROR"))
            {
                this.OnVerifyTransponderFailed(new StringEventArgs(answer.Length > 6 ? answer.Substring(6) : ""));

                this.waitForConfirmation = RequestType.None;
            }
        }
        #endregion EMVCo and signing answer parsing

        #region private methods

        /// <summary>
        /// Builds a UID of "E", a three-character port part and the number padded to 12 digits. For
        /// example, if portName from index 4 on is "7" and number is 42, the result is "E" + "007"
        /// + "0000000000" + "42" = "E007000000000042". Every number below 100000 gives a
        /// 16-character UID.
        /// </summary>
        private string createUID(int number)
        {
            string uid = "E";

            // pad the port number to three digits
            for (int k = this.portName.Substring(4).Length; k < 3; k++)
            {
                uid += "0";
            }

            uid += this.portName.Substring(4);

            // Each branch chooses the count of leading zeros so that number fills 12 digits. For
            // example, 12345 gets seven zeros and 7 gets eleven.
            if (number >= 10000)
            {
                uid += "0000000";
            }
            else if (number >= 1000)
            {
                uid += "00000000";
            }
            else if (number >= 100)
            {
                uid += "000000000";
            }
            else if (number >= 10)
            {
                uid += "0000000000";
            }
            else
            {
                uid += "00000000000";
            }

            uid = uid + number;

            return uid;
        }

        /// <summary>
        /// Publishes the antenna count through the update event, then adds the same UID twice, on
        /// antennas 1 and 2. The second call finds the UID already in the list and goes through the
        /// existing-tag branch, so the list ends with one tag seen on two antennas.
        /// </summary>
        private void ConfigureTestReader(int antennaCount, int tagCount)
        {
            AntennaeCount = antennaCount;

            OnUpdateAntennaCountSuccessful();

            string uid = this.createUID(1);

            this.AddRfidTag(uid, 3, 3, 1, "GALNEREL TAG MEMORY CONTENT              ", 4, "ISO 15693", 0);
            this.AddRfidTag(uid, 5, 5, 2, "GALNEREL TAG MEMORY CONTENT              ", 4, "ISO 15693", 0);
        }

        /// <summary>
        /// Moves currentTestUid from one antenna to the next every 250 ms, on the calling thread.
        /// Nothing inside the loop exits. It returns at once only if the tag list is empty when it
        /// starts.
        /// </summary>
        private void StressTest()
        {
            if (this.TagList.Count == 0)
            {
                return;
            }

            while (true)
            {
                // Removing before adding affects which events fire. If the current antenna was the
                // tag's only one, the tag leaves the list with TagRemoved and AddRfidTag then
                // brings it back with TagAdded. In demo mode the removal does nothing.
                this.RemoveRfidTagAntenna(this.currentTestUid, this.currentTestAnt);

                // Antenna numbers cycle through 1 to 96. Any value outside that range, including
                // the starting value 0, restarts the cycle at 1.
                if (this.currentTestAnt >= 96 || this.currentTestAnt < 1)
                {
                    this.currentTestAnt = 1;
                }
                else
                {
                    this.currentTestAnt++;
                }

                this.AddRfidTag(this.currentTestUid, 1, 2, this.currentTestAnt, this.currentTestMem, 4, "TEST TYPE", 0);

                Thread.Sleep(250);
            }
        }

        /// <summary>
        /// This method switches the reader to its HID mode. The USB connection for programming the reader will be cut.
        /// </summary>
        public void SwitchModeToHID()
        {
            AddRequestToQueue(new Request(null, RequestType.SwitchMode));
        }

        /// <summary>
        /// This is the firmware-update packet index. sendUpdatePacket multiplies it by 4 to find
        /// the byte offset into the image. It has its own lock object, and only this class can set
        /// it.
        /// </summary>
        public int CurrentUpdatePacket
        {
            get
            {
                lock (this.currentUpdatePacketLock)
                {
                    return this.currentUpdatePacket;
                }
            }

            private set
            {
                lock (this.currentUpdatePacketLock)
                {
                    this.currentUpdatePacket = value;
                }
            }
        }

        /// <summary>
        /// This is the total packet count of the update. It is guarded by its own lock in the same
        /// way as CurrentUpdatePacket.
        /// </summary>
        public int TotalUpdatePackets
        {
            get
            {
                lock (this.totalUpdatePacketsLock)
                {
                    return this.totalUpdatePackets;
                }
            }

            private set
            {
                lock (this.totalUpdatePacketsLock)
                {
                    this.totalUpdatePackets = value;
                }
            }
        }

        /// <summary>
        /// Sends the packet for CurrentUpdatePacket but does not advance the index. Each packet
        /// carries up to four firmware bytes starting at CurrentUpdatePacket × 4, framed by a 0x18
        /// start byte and a 0x0D end byte.
        /// </summary>
        private void sendUpdatePacket()
        {
            byte[] frameMarkers = { 0x18, 0x0D };
            byte[] packet;

            // Once the index reaches the end of the image, a single byte at offset 18 of
            // encodedBits is written, UpdateInProgress is cleared, and the method returns without
            // building a packet.
            if (this.CurrentUpdatePacket * 4 >= firmware.Length)
            {
                try
                {
                    // send 0x18 to erase all other possibly overwritten data
                    MySerialPort.Write(this.encodedBits, 18, 1);

                    this.UpdateInProgress = false;

                    this.OnUpdatedFailed();
                }
                catch (Exception e)
                {
                    this.OnUpdatedFailed();
                }

                return;
            }

            // add the remaining zeros even if there are only 2 or 3 bits left

            int remainingBytes = Math.Min(4, firmware.Length - this.CurrentUpdatePacket * 4);

            // Start byte, two coded bytes per firmware byte, end byte. With remainingBytes = 3
            // this is 8 bytes.
            packet = new byte[remainingBytes * 2 + 2];

            // For example, with a 10-byte image and packet index 2, the offset is 8,
            // remainingBytes is min(4, 2) = 2, and the packet is 6 bytes long.
            packet[0] = frameMarkers[0];

            for (int i = 0; i < remainingBytes; i++)
            {
                // Each firmware byte becomes two packet bytes, low nibble first. The 4b5b code
                // goes in the low bits, and the slot index (0 to 7 in a full packet) goes in bits
                // 5 to 7. For example, for i = 1 the low nibble lands in packet[3] tagged 2 << 5 =
                // 0x40, and the high nibble lands in packet[4] tagged 0x60.
                packet[i * 2 + 1] = (byte)(encode_4b5b((byte)(firmware[this.CurrentUpdatePacket * 4 + i] & 0x0F)) | (i * 2 << 5));
                packet[i * 2 + 2] = (byte)(encode_4b5b((byte)(firmware[this.CurrentUpdatePacket * 4 + i] >> 4)) | ((i * 2 + 1) << 5));
            }

            packet[remainingBytes * 2 + 1] = frameMarkers[1];

            try
            {
                MySerialPort.Write(packet, 0, remainingBytes * 2 + 2);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Adds a tag or merges into an existing one, under a lock on tagList. If the UID is found,
        /// the antenna and the rounded temperature are merged, and TagUpdated fires only if either
        /// of them changed. If the UID is not found, a new tag is appended and TagAdded fires.
        /// Events carry clones and are raised while the lock is still held.
        /// </summary>
        private void AddRfidTag(string uid, short rssiValue1, short rssiValue2, short antennaNumber, string tagMemory, int blockCount, string type, int temperature)
        {
            // complete reworked algorithm - performance was really bad because lots of objects were created all the time

            lock (this.tagList)
            {
                // only one scan mode 7 antenna at a time is possible. one doesnt even get the antennarssi when scanning ant7 but the size of one block

                RfidAntenna newAnt = new RfidAntenna(antennaNumber, rssiValue1, rssiValue2);
                // The temperature is rounded to the nearest multiple of 10, and a remainder of
                // exactly 5 rounds up. For example, 245 becomes 250 and 244 becomes 240.
                int remainder = temperature % 10;
                // 243 should be 240. 236 should be 240. 247 should be 250.
                int newTemp = temperature;
                if (remainder >= 5)
                {
                    newTemp += (10 - remainder);
                }
                else
                {
                    newTemp -= remainder;
                }

                for (int i = 0; i < TagList.Count; i++)
                {
                    if (TagList[i].Uid == uid)
                    {
                        // The flag collects the results of both merge steps, so that at most one
                        // TagUpdated event is raised per call.
                        bool update = false;
                        // tag is already in the list. only add antenna
                        if (TagList[i].AddAntenna(newAnt))
                        {
                            update = true;
                        }

                        // only update if temperature differs, this changes iso15693 settings apparently
                        if (TagList[i].UpdateTemperature(newTemp))
                        {
                            update = true;
                        }

                        if (update)
                        {
                            OnTagChanged(new TagChangedEventArgs(TagListAction.TagUpdated, TagList[i].Clone() as RfidTag));
                        }

                        // Only the first entry with this UID is touched. The new-tag code below is
                        // reached only when no entry matched.
                        return;
                    }
                }

                // add new tag
                RfidTag newTag = new RfidTag(uid, newAnt, tagMemory, blockCount, (type == null ? "" : type), newTemp);
                // The list keeps the new tag object itself, while the event receives a separate
                // clone. A null type is stored as an empty string.
                TagList.Add(newTag);
                OnTagChanged(new TagChangedEventArgs(TagListAction.TagAdded, newTag.Clone() as RfidTag));
            }
        }

        /// <summary>
        /// Removes one antenna from a tag. If the tag has no antennas left, it is dropped with
        /// TagRemoved; otherwise TagUpdated fires. In demo mode nothing changes. Locks are taken on
        /// tagList first and demoModeLock second, the same order used by GetTagList and GetTag.
        /// </summary>
        private void RemoveRfidTagAntenna(string uid, short antennaNumber)
        {
            lock (this.tagList)
            {
                lock (this.demoModeLock)
                {
                    if (demoMode)
                    {
                        return;
                    }

                    for (int i = 0; i < TagList.Count; i++)
                    {
                        if (TagList[i].Uid == uid)
                        {
                            // tag found, try to remove antenna
                            TagList[i].RemoveAntenna(antennaNumber);

                            if (TagList[i].AntennaList.Count == 0)
                            {
                                // The clone is taken before RemoveAt, so the TagRemoved event
                                // carries the tag's final state.
                                RfidTag removedTag = TagList[i].Clone() as RfidTag;

                                // antenna list is empty -> remove tag from list
                                TagList.RemoveAt(i);

                                OnTagChanged(new TagChangedEventArgs(TagListAction.TagRemoved, removedTag));
                            }
                            else
                            {
                                OnTagChanged(new TagChangedEventArgs(TagListAction.TagUpdated, TagList[i].Clone() as RfidTag));
                            }

                            return;
                        }
                    }
                }
            }
        }

        #endregion private methods

        #region public methods

        /// <summary>
        /// Get the current list of tags
        /// </summary>
        /// <returns>The current list of tags.</returns>
        public List<RfidTag> GetTagList()
        {
            // Returns a new list of clones, so callers cannot change the stored tags or the list
            // itself. In demo mode with showTags off, the result is empty even if the internal
            // list holds tags.
            lock (this.tagList)
            {
                lock (this.demoModeLock)
                {
                    if (demoMode && !showTags)
                    {
                        return new List<RfidTag>();
                    }

                    List<RfidTag> returnTagList = new List<RfidTag>();
                    foreach (RfidTag tag in tagList)
                    {
                        returnTagList.Add(tag.Clone() as RfidTag);
                    }

                    return returnTagList;
                }
            }
        }

        /// <summary>
        /// Get a specific tag
        /// </summary>
        /// <returns>The desired tag.</returns>
        public RfidTag GetTag(string uid)
        {
            // Returns a clone of the first tag with a matching UID. It returns null when no tag
            // matches, or when tags are hidden by demo mode without showTags.
            lock (this.tagList)
            {
                lock (this.demoModeLock)
                {
                    if (demoMode && !showTags)
                    {
                        return null;
                    }

                    for (int i = 0; i < tagList.Count; i++)
                    {
                        if (tagList[i].Uid == uid)
                        {
                            return tagList[i].Clone() as RfidTag;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Play a sound with the integrated buzzer for specified length of time.
        /// </summary>
        /// <param name="time">Playback duration for buzzer in milliseconds.</param>
        public void PlaySound(int time)
        {
            // The request is dropped silently when sound is not allowed or the time is negative,
            // while 0 is still sent. For example, a time of 200 queues "ATS 200\r\n".
            if (!AllowSoundPlay || time < 0)
            {
                return;
            }

            AddRequestToQueue(new Request("ATS " + time + "\r\n", RequestType.PlaySound));
        }

        /// <summary>
        /// Sends a transceive command with the specified data bytes to an ISO 14443A tag.
        /// </summary>
        /// <param name="dataOut">Data bytes to send.</param>
        public void TransceiveISO14443A(byte[] dataOut)
        {
            // Each byte is appended as two uppercase hex digits. For example, { 0x00, 0xA4 }
            // becomes "AT+Transceive,00A4\r\n".
            string request = "AT+Transceive,";

            for (int i = 0; i < dataOut.Length; i++)
            {
                request += dataOut[i].ToString("X02");
            }

            request += "\r\n";

            AddRequestToQueue(new Request(request, RequestType.Iso14443ATransceive));
        }

        public void SelectISO14443A()
        {
            AddRequestToQueue(new Request("AT+Select\r\n", RequestType.Iso14443ASelect));
        }

        public void UpdateReaderInformations()
        {
            AddRequestToQueue(new Request("ATI\r\n", RequestType.UpdateReaderInformations));
        }

        public void SetHfPower(short power)
        {
            if (!AllowHfPowerSet)
            {
                return;
            }

            // The power is written in decimal: 3 becomes "AT+P3\r\n". When AllowHfPowerSet is
            // false, the call does nothing and no event is raised.
            AddRequestToQueue(new Request("AT+P" + power + "\r\n", RequestType.SetHfPower));
        }

        public void SelectIso(bool ISO15693, bool ISO14443A, bool ISO14443B)
        {
            if (!IsoselectEnabled)
            {
                TriggerEvent(false, RequestType.IsoSelection); // response will be ignored anyway, but the event must be triggered
                return;
            }

            // The payload is a bool array in the order ISO 15693, ISO 14443A, ISO 14443B. When ISO
            // selection is disabled, nothing is queued and the failure event fires at once.
            AddRequestToQueue(new Request(new bool[] { ISO15693, ISO14443A, ISO14443B }, RequestType.IsoSelection));
        }

        public void Reflect(string msg, short PCDtoPICC, short PICCtoPCD)
        {
            // For example, Reflect("AB", 1, 2) queues "AT+REFLECT,1,2=AB\r\n".
            AddRequestToQueue(new Request("AT+REFLECT," + PCDtoPICC.ToString() + "," + PICCtoPCD + "=" + msg + "\r\n", RequestType.Reflect));
        }
        public void UpdateIsoModes()
        {
            AddRequestToQueue(new Request("AT+ISOSEL?\r\n", RequestType.UpdateIsoMode));
        }

        public void ActivateAntenna(int antenna)
        {
            // The antenna number is written in decimal, so 3 becomes "AT+ANT3\r\n".
            AddRequestToQueue(new Request("AT+ANT" + antenna + "\r\n", RequestType.ActivateAntenna));
        }

        /// <summary>
        /// Holds the active scan-mode flags. The test-reader branch of ChangeScanMode sets it
        /// directly, because no reader answer updates it in that mode.
        /// </summary>
        public ScanModeFlags ScanModeF
        {
            get
            {
                lock (this.scanModeFLock)
                {
                    return this.scanModeF;
                }
            }

            private set
            {
                lock (this.scanModeFLock)
                {
                    this.scanModeF = value;
                }
            }
        }

        /// <summary>
        /// Holds a second set of scan-mode flags, guarded by its own lock, separate from ScanModeF.
        /// </summary>
        public ScanModeFlags ScanModeFNew
        {
            get
            {
                lock (this.scanModeFNewLock)
                {
                    return this.scanModeFNew;
                }
            }

            private set
            {
                lock (this.scanModeFNewLock)
                {
                    this.scanModeFNew = value;
                }
            }
        }

        /// <summary>
        /// Disable automatic Tag-Scan.
        /// </summary>
        public void DisableScan()
        {
            // Readers with firmware 2.06 or later are disabled through the flag overload. Older
            // firmware gets numeric scan mode 0.
            if (FirmwareVersionGreaterOrEqualThan("2.06"))
            {
                ChangeScanMode(false, false, false, false, false, false, false, false, false);
            }
            else
            {
                ChangeScanMode(0);
            }
        }

        /// <summary>
        /// Maps the numeric scan modes 0 to 7 to flags. Modes 2 to 7 include Multi, and any number
        /// outside 0 to 7 gives Disable. For example, 5 becomes Enable | Rssi | Multi.
        /// </summary>
        private ScanModeFlags ConvertScanModeToFlags(short scanMode)
        {
            switch (scanMode)
            {
                case 0: return ScanModeFlags.Disable;
                case 1: return ScanModeFlags.Enable;
                case 2: return ScanModeFlags.Enable | ScanModeFlags.AC | ScanModeFlags.Multi;
                case 3: return ScanModeFlags.Enable | ScanModeFlags.Ant | ScanModeFlags.Multi;
                case 4: return ScanModeFlags.Enable | ScanModeFlags.AC | ScanModeFlags.Ant | ScanModeFlags.Multi;
                case 5: return ScanModeFlags.Enable | ScanModeFlags.Rssi | ScanModeFlags.Multi;
                case 6: return ScanModeFlags.Enable | ScanModeFlags.AC | ScanModeFlags.Rssi | ScanModeFlags.Multi;
                case 7: return ScanModeFlags.Enable | ScanModeFlags.AC | ScanModeFlags.Ant | ScanModeFlags.Rssi | ScanModeFlags.Multi;
                default: return ScanModeFlags.Disable;
            }
        }

        /// <summary>
        /// Change Scan-Mode offered in AT-Service.
        /// </summary>
        /// <param name="scanMode">Scan-Mode Number </param>
        public void ChangeScanMode(short scanMode)
        {
            // The numeric mode is queued as the request's payload without any conversion here.
            AddRequestToQueue(new Request(scanMode, RequestType.ChangeScanMode));
        }

        /// <summary>
        /// Change Scan-Mode by using specific Flags.
        /// </summary>
        /// <param name="smEnable">Enable Scan</param>
        /// <param name="smAc">AntiCollision</param>
        /// <param name="smAnt">Scan one after another</param>
        /// <param name="smRssi">Value of tag output amplitude</param>
        /// <param name="smData">100 characters / little tedius</param>
        /// <param name="smShort">UID characters</param>
        /// <param name="smType">10 characters / Tag name of RFID system</param>
        public void ChangeScanMode(bool smEnable, bool smAc, bool smAnt, bool smRssi, bool smData, bool smShort, bool smType)
        {
            // Starts from Disable and ORs in one flag per true argument. For example, smEnable and
            // smRssi alone give Enable | Rssi | Multi.
            ScanModeFlags flags = ScanModeFlags.Disable;

            if (smEnable) { flags |= ScanModeFlags.Enable; }
            if (smAc) { flags |= ScanModeFlags.AC; }
            if (smAnt) { flags |= ScanModeFlags.Ant; }
            if (smRssi) { flags |= ScanModeFlags.Rssi; }
            if (smData) { flags |= ScanModeFlags.Data; }
            if (smShort) { flags |= ScanModeFlags.Short; }
            if (smType) { flags |= ScanModeFlags.Type; }
            flags |= ScanModeFlags.Multi; // always use multi scanmode for now

            // A test reader sends no command. It clears the cached tag information, memory and
            // progress, stores the flags, and reports success through TriggerEvent.
            if (IsTestReader)
            {
                //properties updated via events in test mode while commands dont have any result
                this.TagInformation = null;
                this.TagMemory = null;
                this.TagMemoryReadWriteProgress = null;
                this.ScanModeF = flags;

                TriggerEvent(true, RequestType.ChangeScanMode);
                return;
            }

            AddRequestToQueue(new Request(flags, RequestType.ChangeScanModeFlags));
        }

        /// <summary>
        /// Change Scan-Mode by using specific Flags.
        /// </summary>
        /// <param name="smEnable">Enable Scan</param>
        /// <param name="smAc">AntiCollision</param>
        /// <param name="smAnt">Scan one after another</param>
        /// <param name="smRssi">Value of tag output amplitude</param>
        /// <param name="smData">100 characters / little tedius</param>
        /// <param name="smShort">UID characters</param>
        /// <param name="smType">10 characters / Tag name of RFID system</param>
        public void ChangeScanMode(bool smEnable, bool smAc, bool smAnt, bool smRssi, bool smData, bool smShort, bool smType, bool smTemp, bool smBeep)
        {
            // beep is set in Special Functions
            ScanModeFlags flags = ScanModeFlags.Disable;

            // Builds the flags the same way as the seven-argument overload, with Temperature added
            // for smTemp.
            if (smEnable) { flags |= ScanModeFlags.Enable; }
            if (smAc) { flags |= ScanModeFlags.AC; }
            if (smAnt) { flags |= ScanModeFlags.Ant; }
            if (smRssi) { flags |= ScanModeFlags.Rssi; }
            if (smData) { flags |= ScanModeFlags.Data; }
            if (smShort) { flags |= ScanModeFlags.Short; }
            if (smType) { flags |= ScanModeFlags.Type; }
            if (smTemp) { flags |= ScanModeFlags.Temperature; }
            flags |= ScanModeFlags.Multi; // always use multi scanmode for now

            // A test reader takes the same local path as in the seven-argument overload: caches
            // cleared, flags stored, success event raised.
            if (IsTestReader)
            {
                //properties updated via events in test mode while commands dont have any result
                this.TagInformation = null;
                this.TagMemory = null;
                this.TagMemoryReadWriteProgress = null;
                this.ScanModeF = flags;

                TriggerEvent(true, RequestType.ChangeScanMode);
                return;
            }

            AddRequestToQueue(new Request(flags, RequestType.ChangeScanModeFlags));
        }

        public void ChangeScanModeByEnum(ScanModeFlags flags)
        {
            // Multi is added even if the caller left it out, so this overload behaves the same as
            // the bool overloads.
            flags |= ScanModeFlags.Multi;
            AddRequestToQueue(new Request(flags, RequestType.ChangeScanModeFlags));
        }

        public void ResetScanMode()
        {
            // The request carries no payload; only its type, ResetScanMode, marks what should
            // happen.
            AddRequestToQueue(new Request(null, RequestType.ResetScanMode));
        }

        public void UpdateScanMode()
        {
            AddRequestToQueue(new Request("AT+SCAN?\r\n", RequestType.UpdateScanMode));
        }

        public void GetChallenge()
        {
            AddRequestToQueue(new Request("AT+Challenge\r\n", RequestType.GetChallenge));
        }

        public void UpdateAntennaeCount()
        {
            AddRequestToQueue(new Request("AT+ANT?\r\n", RequestType.UpdateAntennaCount));
        }

        public void UpdateHfFieldStatus()
        {
            AddRequestToQueue(new Request("AT+RF?\r\n", RequestType.UpdateHfFieldStatus));
        }

        public void ScanForTagSystemInformation()
        {
            AddRequestToQueue(new Request("AT+S\r\n", RequestType.UpdateTagInformations));
        }

        public short[] TagMemoryReadWriteProgress
        {
            get
            {
                lock (this.tagMemoryReadWriteProgressLock)
                {
                    return this.tagMemoryReadWriteProgress;
                }
            }

            private set
            {
                lock (this.tagMemoryReadWriteProgressLock)
                {
                    this.tagMemoryReadWriteProgress = value;
                }
            }
        }

        /// <summary>
        /// Write new tag memory to reader.
        /// The memory is written in a background thread.
        /// </summary>
        /// <param name="newTagMemory">
        /// byte[BlockCount, BlockSize]
        /// Any blocks with additional or different entry from TagMemory will be written to the tag memory.
        /// </param>
        public void WriteTagMemory(byte[,] newTagMemory, bool requestFlag)
        {
            // A null array is ignored and no event is raised. The write runs on a background
            // thread, so this call returns at once. Thread.Sleep(0) gives up the rest of the
            // caller's time slice.
            if (newTagMemory == null)
            {
                return;
            }

            Thread writeTagMemoryThread = new Thread(WriteTagMemoryHelper) { IsBackground = true };
            writeTagMemoryThread.Start(new TagMemoryToWrite(newTagMemory, requestFlag));
            Thread.Sleep(0);
        }

        public void WriteTagMemory(byte[,] newTagMemory, bool requestFlag, bool[] blocksToLock, string uid)
        {
            if (newTagMemory == null)
            {
                return;
            }

            // Same as the two-argument overload, except that the blocks to lock and the target UID
            // also travel in TagMemoryToWrite.
            Thread writeTagMemoryThread = new Thread(WriteTagMemoryHelper) { IsBackground = true };
            writeTagMemoryThread.Start(new TagMemoryToWrite(newTagMemory, requestFlag, blocksToLock, uid));
            Thread.Sleep(0);
        }

        public byte[,] TagMemory
        {
            get
            {
                // The lock only guards swapping the array reference. Callers receive the stored
                // array itself.
                lock (this.tagMemoryLock)
                {
                    return this.tagMemory;
                }
            }

            private set
            {
                lock (this.tagMemoryLock)
                {
                    this.tagMemory = value;
                }
            }
        }

        /// <summary>
        /// Read out the tag memory of last visited tag into an 2-dimensional array.
        /// Call this method as singlethread operation (not from event handler).
        /// </summary>
        public void ReadTagMemory()
        {
            bool ok = true;
            // BlockCount and BlockSize are read together under tagInformationLock, so a concurrent
            // update of TagInformation cannot mix values from two tags.
            lock (this.tagInformationLock)
            {
                // A single AT+R request is used only for tags of at most 112 bytes on firmware
                // 2.06 or later. For example, 28 blocks × 4 bytes = 112 uses the single request,
                // while 32 × 4 = 128 falls back to the helper thread. A missing TagInformation
                // also uses the helper thread.
                if (this.TagInformation == null || this.TagInformation.BlockCount * this.TagInformation.BlockSize > 112)
                {
                    ok = false;
                }
            }

            if (ok && FirmwareVersionGreaterOrEqualThan("2.06"))
            {
                AddRequestToQueue(new Request("AT+R\r\n", RequestType.GetTagMemoryBunch));
            }
            else
            {
                Thread readTagMemoryThread = new Thread(ReadTagMemoryHelper) { IsBackground = true };
                readTagMemoryThread.Start();
                Thread.Sleep(0);
            }
        }

        public void InventoryScan(bool antiCollision)
        {
            // Both commands share the InventoryScan request type. The chosen command decides
            // whether anticollision is used.
            if (antiCollision)
            {
                AddRequestToQueue(new Request("AT+A\r\n", RequestType.InventoryScan));
            }
            else
            {
                AddRequestToQueue(new Request("AT+I\r\n", RequestType.InventoryScan));
            }
        }

        public byte[] RegisterContent
        {
            get
            {
                lock (this.registerContentLock)
                {
                    // Like TagMemory, this returns the stored array reference under its own lock.
                    return registerContent;
                }
            }

            private set
            {
                lock (this.registerContentLock)
                {
                    this.registerContent = value;
                }
            }
        }

        public void ReadRegister(byte register)
        {
            // The payload pairs the number of commands with their text. The register is written as
            // two uppercase hex digits and each command ends with "\r" only. For example, 0x0A
            // gives "AT+TRREG,0A\r" with count 1.
            AddRequestToQueue(new Request(new KeyValuePair<int, string>(1, "AT+TRREG," + String.Format("{0:x2}", register).ToUpper() + "\r"), RequestType.ReadRegister));
        }

        public void ReadRegisterMulti(byte[] register)
        {
            // Arrays longer than three are split into chunks of at most three, and each chunk is
            // queued separately through recursion. For example, seven registers give requests of
            // 3, 3 and 1. Up to three registers go into one request with the commands joined and
            // their count attached.
            if (register.Length > 3)
            {
                // calc into readregistermulti 3byte chunks if needed
                for (int k = 0; k < register.Length; k += 3)
                {
                    byte[] temp = new byte[Math.Min(3, register.Length - k)];
                    for (int l = 0; l < temp.Length; l++)
                    {
                        temp[l] = register[k + l];
                    }

                    ReadRegisterMulti(temp);
                }

                return;
            }

            string requestString = "";

            for (int i = 0; i < register.Length; i++)
            {
                requestString += "AT+TRREG," + String.Format("{0:x2}", register[i]).ToUpper() + "\r";
            }

            AddRequestToQueue(new Request(new KeyValuePair<int, string>(register.Length, requestString), RequestType.ReadRegister));
        }

        public void WriteRegister(byte register, byte value)
        {
            // Both the register and the value are written as two uppercase hex digits, followed by
            // a fixed third argument. For example, register 0x09 with value 0x21 gives
            // "AT+TWREG,09,21,...".
            AddRequestToQueue(new Request("AT+TWREG," + String.Format("{0:x2}", register).ToUpper() + "," + String.Format("{0:x2}", value).ToUpper() + ",hubbeltubbelwubbel\r", RequestType.WriteRegister));
        }

        public byte[] ConfigRegisterContent
        {
            get
            {
                // The lock only guards swapping the array reference, as with RegisterContent.
                lock (this.configRegisterContentLock)
                {
                    return configRegisterContent;
                }
            }

            private set
            {
                lock (this.configRegisterContentLock)
                {
                    this.configRegisterContent = value;
                }
            }
        }

        /// <summary>
        /// The plain config-register read events carry no data, while the Adv variants carry
        /// ReadConfigRegisterEventArgs.
        /// </summary>
        public event EventHandler readConfigRegisterFailed;

        public event EventHandler<ReadRegisterEventArgs> readConfigRegisterSuccessful;

        public event EventHandler<ReadConfigRegisterEventArgs> readConfigRegisterFailedAdv;

        public event EventHandler<ReadConfigRegisterEventArgs> readConfigRegisterSuccessfulAdv;

        public void ReadConfigRegister(byte register)
        {
            // A single register is wrapped in an array and read with default priority and no
            // identifier.
            this.ReadConfigRegister(new byte[] { register }, RequestPriority.Default, null);
        }

        public void ReadConfigRegister(byte[] register)
        {
            this.ReadConfigRegister(register, RequestPriority.Default, null);
        }

        public void ReadConfigRegister(byte[] register, RequestPriority priority, object identifier)
        {
            // Arrays longer than five are split into chunks of at most five. Each chunk is queued
            // with the same priority and identifier, so twelve registers give requests of 5, 5 and
            // 2. Register numbers are written in decimal: 17 gives "AT+Config,17?\r".
            if (register.Length > 5)
            {
                // calc into readregistermulti 5byte chunks if needed
                for (int k = 0; k < register.Length; k += 5)
                {
                    byte[] temp = new byte[Math.Min(5, register.Length - k)];
                    for (int l = 0; l < temp.Length; l++)
                    {
                        temp[l] = register[k + l];
                    }

                    this.ReadConfigRegister(temp, priority, identifier);
                }

                return;
            }

            string requestString = "";

            for (int i = 0; i < register.Length; i++)
            {
                requestString += "AT+Config," + String.Format("{0:d}", register[i]).ToUpper() + "?\r";
            }

            AddRequestToQueue(new Request(new KeyValuePair<int, string>(register.Length, requestString), RequestType.ReadConfigRegister, null, identifier), priority);
        }

        public void WriteConfigRegister(byte register, byte value)
        {
            this.WriteConfigRegister(register, value, RequestPriority.Default, null);
        }

        public void WriteConfigRegister(byte register, byte value, RequestPriority priority, object identifier)
        {
            // The register is written in decimal and the value in uppercase hex, so register 17
            // with value 10 gives "AT+Config,17=0A\r". The attached WriteConfigRegisterEventArgs
            // keeps the identifier, register and value with the request.
            AddRequestToQueue(new Request("AT+Config," + String.Format("{0:d}", register).ToUpper() + "=" + String.Format("{0:x2}", value).ToUpper() + "\r", RequestType.WriteConfigRegister, new object[] { new WriteConfigRegisterEventArgs() { Identifier = identifier, Register = register, Value = value } }, identifier), priority);
        }

        public void WriteConfigRegisterPW(byte register, byte value)
        {
            // Sends the same command as WriteConfigRegister, with a fixed extra argument after the
            // value, default priority and no identifier.
            AddRequestToQueue(new Request("AT+Config," + String.Format("{0:d}", register).ToUpper() + "=" + String.Format("{0:x2}", value).ToUpper() + ",iamreallysure\r", RequestType.WriteConfigRegister, new object[] { new WriteConfigRegisterEventArgs() { Identifier = null, Register = register, Value = value } }, null), RequestPriority.Default);
        }

        public void WriteConfigRegisterCustomPW(byte register, byte value, string password)
        {
            // The caller's password is appended as given after a comma, then "\r". Priority is
            // default and no identifier is attached.
            AddRequestToQueue(new Request("AT+Config," + String.Format("{0:d}", register).ToUpper() + "=" + String.Format("{0:x2}", value).ToUpper() + "," + password + "\r", RequestType.WriteConfigRegister, new object[] { new WriteConfigRegisterEventArgs() { Identifier = null, Register = register, Value = value } }, null), RequestPriority.Default);
        }

        public event EventHandler writeConfigRegisterFailed;

        public event EventHandler writeConfigRegisterSuccessful;
        /// <summary>
        /// The Adv variants of the write events carry WriteConfigRegisterEventArgs. The plain
        /// events carry no data.
        /// </summary>
        public event EventHandler<WriteConfigRegisterEventArgs> writeConfigRegisterFailedAdv;
        public event EventHandler<WriteConfigRegisterEventArgs> writeConfigRegisterSuccessfulAdv;

        public void ChangeHfFieldStatus(bool activate)
        {
            // The payload is the short value 1 to activate the field or 0 to deactivate it.
            AddRequestToQueue(new Request((short)(activate ? 1 : 0), RequestType.ChangeHfFieldStatus));
        }

        public void ResetReader(int timeout)
        {
            // The timeout is appended in decimal, so 500 gives "ATZ500\r\n".
            AddRequestToQueue(new Request("ATZ" + timeout + "\r\n", RequestType.ReaderReset));
        }

        public void GetLEDStateSingle(int antenna)
        {
            // For example, antenna 3 gives "AT+LED,3?\r\n".
            AddRequestToQueue(new Request("AT+LED," + antenna + "?\r\n", RequestType.GetLEDStateSingle));
        }

        public void GetAllLEDStates()
        {
            AddRequestToQueue(new Request("AT+LED?\r\n", RequestType.GetLEDStateMulti));
        }

        public void SetLEDStateSingle(int antenna, short state)
        {
            // Only states 0, 1 and 2 are accepted. Any other value returns without an event or a
            // request.
            if (state != 0 && state != 1 && state != 2)
            {
                return;
            }

            // A test reader raises the success event at once, and the request below is still
            // queued afterwards.
            if (this.IsTestReader)
            {
                OnSetLEDStateSuccessful(new LEDStateSingleEventArgs(antenna, state));
            }

            AddRequestToQueue(new Request(new GetSetLEDStateArgs(antenna, state, 0), RequestType.SetLEDState));
        }
        #endregion public methods
    }
}
