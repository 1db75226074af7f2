/*
 * Parses the reader's answer lines one at a time for the request that is waiting. DispatchAnswer
 * picks the parser from waitForConfirmation and calls it with dispatchLock held. Most parsers keep
 * data lines in reader state or in RequestAnswer. When OK or a line starting with ERROR arrives,
 * they raise the success or failure event and set waitForConfirmation to None, which lets
 * RequestWorker send the next queued request. Several parsers share per-request state that
 * SendRequest sets before the command goes out: RequestAnswer (cleared to null),
 * RequestAssociatedUid, CurrentMemoryBlock and the register countdowns. InterpretUpdateCommand
 * differs: during a firmware update it takes single boot loader bytes rather than lines.
 */
using System;


using System.Linq;





using System.Resources;


using System.Security.Cryptography;


using System.Text.RegularExpressions;



using System.Globalization;












namespace ReaderManagement {
public partial class RfidReader {



	#region Request Handling

	#region Response Interpretation



	#region Tag Memory Read/Write Commands



	/// <summary>
	/// Reads the memory of the tag named by RequestAssociatedUid, which SendRequest takes from the
	/// first element of a uid-bound request. With no UID every line, OK included, is ignored, so
	/// the request ends only when RequestWorker's timeout dispatches ERROR and clears the wait.
	/// </summary>
	private void ParseReadTagMemory(string answer) {

		if (RequestAssociatedUid == null)

			return;



		// Matches the header "+DATA", an optional space, the byte count and ':' or '='; the data
		// follows on the same line.
		parseForTagRegex = new Regex(@"\+DATA ?\d+[:=]");

		parseForTagMatch = parseForTagRegex.Match(answer);

		if (parseForTagMatch.Success) {

			string tagMemory = null;

			try {

				int length;

				// Index 5 is the character after "+DATA": with a space the digits start at 6,
				// otherwise at 5, and the trailing separator is cut off. "+DATA 12:" gives
				// Substring(6, 2) = "12"; "+DATA12=" gives Substring(5, 2) = "12".
				if (parseForTagMatch.Value[5] == ' ')

					length = Convert.ToInt32(parseForTagMatch.Value.Substring(6, parseForTagMatch.Value.Length - 7));

				else

					length = Convert.ToInt32(parseForTagMatch.Value.Substring(5, parseForTagMatch.Value.Length - 6));



				// Everything after the first occurrence of the header is data; TakeLine keeps CR
				// and LF inside a counted data field, so such bytes arrive here as part of the
				// string.
				int indexOfData = answer.IndexOf(parseForTagMatch.Value) + parseForTagMatch.Value.Length;

				tagMemory = answer.Substring(indexOfData);

				// A count that disagrees with the characters received discards the data, as does
				// any exception from the conversion or Substring above.
				if (tagMemory.Length != length) {

					tagMemory = null;

				}





			}

			catch (Exception) {

				tagMemory = null;

			}



			// Only a line carrying the header touches RequestAnswer; other lines before OK leave
			// the stored data alone.
			this.RequestAnswer = tagMemory;

		}





		// The data line is stored in RequestAnswer. Success or failure is decided only when the
		// closing OK arrives, so a missing or unparsable data line, or one whose length differs
		// from its count, leaves RequestAnswer null and the read is reported as failed.
		if (answer.Equals("OK")) {

			if (this.RequestAnswer != null) {

				// Both the copy stored in the tag and the array in the event are built with this
				// same value.
				int bytesPerAddress = 4;

				// The hold tag mode methods lock tagList too, so this search cannot run while they
				// raise events for the list or clear it.
				lock (tagList) {

					// Only the first tag with a matching UID is updated; if none matches, nothing
					// is stored but the success event is still raised.
					for (int i = 0; i < TagList.Count; i++)

						if (TagList[i].Uid == this.RequestAssociatedUid) {

							TagList[i].SetTagMemory((string)this.RequestAnswer, bytesPerAddress);

							break;

						}

				}



				// The event carries the raw string as well as its array form.
				this.OnReadSelectedTagMemorySuccessful(new TagMemoryChangedEventArgs(requestAssociatedUid,

				 (string)this.RequestAnswer, RfidTag.ConvertToMemoryArray((string)this.RequestAnswer, bytesPerAddress)));

			}

			else {

				this.OnReadSelectedTagMemoryFailed(new StringEventArgs(this.RequestAssociatedUid));

			}

			waitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("ERROR")) {

			this.OnReadSelectedTagMemoryFailed(new StringEventArgs(this.RequestAssociatedUid));

			waitForConfirmation = RequestType.None;

		}

	}





	/// <summary>
	/// Data lines are ignored; the outcome events get the request's Arguments as MemoryContentArgs,
	/// or null if they hold another type.
	/// </summary>
	private void ParseWriteTagMemory(string answer) {

		if (answer.Equals("OK")) {

			this.OnWriteSelectedTagMemorySuccessful(CurrentRequest.Arguments as MemoryContentArgs);

			waitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("ERROR")) {

			this.OnWriteSelectedTagMemoryFailed(CurrentRequest.Arguments as MemoryContentArgs);

			waitForConfirmation = RequestType.None;

		}

	}



	#endregion



	#region Register & ConfigRegister Read/Write Commands



	/// <summary>
	/// One request may ask for several registers: SendRequest sets ReadRegisterResponsesLeft from
	/// the key of its KeyValuePair, and each OK or ERROR counts one down. With a count of 3 the
	/// wait ends at the third closing line; earlier ones only decrement.
	/// </summary>
	private void ParseReadRegisterAnswer(string answer) {

		if (answer.Equals("OK")) {

			ReadRegisterResponsesLeft--;

			if (ReadRegisterResponsesLeft == 0)

				waitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("ERROR")) {

			ReadRegisterResponsesLeft--;

			if (ReadRegisterResponsesLeft == 0)

				waitForConfirmation = RequestType.None;

		}

		else {

			try {

				// A data line holds "REG=" and "VALUE=", each with two hex digits; they are
				// matched separately, so their order in the line does not matter.
				Regex regEx = new Regex(@"REG=[0-9abcdefABCDEF]{2}");

				Match match = regEx.Match(answer);

				if (match.Success) {

					// Substring(4, 2) takes the two hex digits after "REG="; "REG=1F" gives
					// register 31.
					byte register = Convert.ToByte(match.Value.Substring(4, 2), 16);

					regEx = new Regex(@"VALUE=[0-9abcdefABCDEF]{2}");

					match = regEx.Match(answer);

					if (match.Success) {

						// The success event is raised for each register value line, before the
						// closing OK.
						RegisterContent[register] = Convert.ToByte(match.Value.Substring(6, 2), 16);

						this.OnReadRegisterSuccessful(new ReadRegisterEventArgs(true, register,

							RegisterContent[register]));

					}

				}

			}

			catch {

			}

		}

	}





	/// <summary>
	/// No event is raised either way; the caller sees only the end of the wait.
	/// </summary>
	private void ParseWriteRegisterAnswer(string answer) {

		if (answer.Equals("OK")) {

			waitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("ERROR")) {

			waitForConfirmation = RequestType.None;

		}

	}





	/// <summary>
	/// switchMode is true when DispatchAnswer calls this for SwitchModeRead, the first step of
	/// switching to HID mode; the countdown works as in ParseReadRegisterAnswer.
	/// </summary>
	private void ParseReadConfigRegisterAnswer(string answer, bool switchMode) {

		if (answer.Equals("OK")) {

			ReadConfigRegisterResponsesLeft--;

			if (ReadConfigRegisterResponsesLeft == 0)

				waitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("ERROR")) {

			ReadConfigRegisterResponsesLeft--;

			if (ReadConfigRegisterResponsesLeft == 0)

				waitForConfirmation = RequestType.None;

			// OnSwitchModeFailed clears switchModeRegisterRead, so a later SwitchMode request
			// starts again with the register read.
			if (switchMode)

				OnSwitchModeFailed();





			// Both the plain event and the one with arguments are raised; on failure the latter
			// carries only the request's Identifier.
			TriggerEventInGuiContext(readConfigRegisterFailed);

			TriggerEventInContext<ReadConfigRegisterEventArgs>(readConfigRegisterFailedAdv, new ReadConfigRegisterEventArgs() {

				Identifier = this.CurrentRequest.Identifier

			});

		}

		else {

			try {

				// Matches "+CONFIG ", a decimal register number, ':' and a two-digit hex value.
				Regex regex = new Regex(@"\+CONFIG \d+:[0-9abcdefABCDEF]{2}");

				Match match = regex.Match(answer);

				if (match.Success) {

					// The register number runs from index 8 to the colon and is decimal; the value
					// is hex. "+CONFIG 12:4F" gives register 12 and value 79. A register above 255
					// makes Convert.ToByte throw, and the empty catch drops the line.
					byte register = Convert.ToByte(match.Value.Substring(8, match.Value.IndexOf(':') - 8));

					byte value = Convert.ToByte(match.Value.Substring(match.Value.IndexOf(':') + 1, 2), 16);

					ConfigRegisterContent[register] = value;



					TriggerEventInContext<ReadRegisterEventArgs>(readConfigRegisterSuccessful, new ReadRegisterEventArgs(true, register,

						ConfigRegisterContent[register]));

					TriggerEventInContext<ReadConfigRegisterEventArgs>(readConfigRegisterSuccessfulAdv, new ReadConfigRegisterEventArgs() {

						Register = register,

						Value = value,

						Identifier = this.CurrentRequest.Identifier

					});





					// The mode switch goes on only after the value is in ConfigRegisterContent,
					// which SendRequest's SwitchMode case reads to choose between writing bit 0x40
					// and resetting.
					if (switchMode)

						SwitchModeToHID();

				}

			}

			catch {

			}

		}

	}



	/// <summary>
	/// For SwitchModeWrite, SendRequest replaced CurrentRequest with a request whose first
	/// parameter is a WriteConfigRegisterEventArgs for register 0, so Parameters[0] below holds
	/// that register and value.
	/// </summary>
	private void ParseWriteConfigRegisterAnswer(string answer, bool switchMode) {

		if (answer.Equals("OK")) {

			waitForConfirmation = RequestType.None;

			if (switchMode) {

				// The cache is updated to match what was written, so the next SwitchMode step sees
				// bit 0x40 set and sends the reset; without it SendRequest would write the
				// register again.
				ConfigRegisterContent[0] |= 64;

				SwitchModeToHID();

			}



			TriggerEventInGuiContext(writeConfigRegisterSuccessful);

			this.TriggerEventInContext<WriteConfigRegisterEventArgs>(writeConfigRegisterSuccessfulAdv, this.CurrentRequest.Parameters[0] as WriteConfigRegisterEventArgs);

		}

		else if (answer.StartsWith("ERROR")) {

			waitForConfirmation = RequestType.None;

			if (switchMode)

				OnSwitchModeFailed();

			TriggerEventInGuiContext(writeConfigRegisterFailed);

			

			this.TriggerEventInContext<WriteConfigRegisterEventArgs>(writeConfigRegisterFailedAdv, this.CurrentRequest.Parameters[0] as WriteConfigRegisterEventArgs);



		}





	}



	#endregion



	#region SCAN Commands



	/// <summary>
	/// Handles ChangeScanMode, ChangeScanModeFlags and ResetScanMode alike and reports all three
	/// through the ChangeScanMode events. Either outcome drops the tag information, the tag memory
	/// and every listed tag, announcing each tag as removed.
	/// </summary>
	private void ParseChangeScanModeFlagsAnswer(string answer) {

		if (answer.Equals("OK")) {

			this.TagInformation = null;

			this.TagMemory = null;

			this.TagMemoryReadWriteProgress = null;

			// SendRequest set ScanModeFNew from the request, so the new mode is taken over only
			// once the reader confirms it.
			this.ScanModeF = ScanModeFNew;

			foreach (RfidTag tag in TagList) {

				// A clone is passed because the handler may run later through the
				// SynchronizationContext, after the list has been cleared. Hidden held tags raise
				// nothing here, as OnTagChanged returns early for them.
				OnTagChanged(new TagChangedEventArgs(TagListAction.TagRemoved, tag.Clone() as RfidTag));

			}

			this.TagList.Clear();

			TriggerEvent(true, RequestType.ChangeScanMode);

			WaitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("ERROR")) {

			this.TagInformation = null;

			this.TagMemory = null;

			this.TagMemoryReadWriteProgress = null;

			// After a failed change the mode is set to Unknown rather than kept.
			this.ScanModeF = ScanModeFlags.Unknown;

			foreach (RfidTag tag in TagList) {

				OnTagChanged(new TagChangedEventArgs(TagListAction.TagRemoved, tag.Clone() as RfidTag));

			}

			this.tagList.Clear();

			TriggerEvent(false, RequestType.ChangeScanMode);

			WaitForConfirmation = RequestType.None;

		}

	}



	/// <summary>
	/// Flags start at Enable and each known word adds its flag; unknown words such as "ON" add
	/// nothing, so "+SCAN=ON,ANT,RSSI" gives Enable | Ant | Rssi. "OFF" replaces what came before
	/// with Disable, but words after it are still added.
	/// </summary>
	private void ParseUpdateScanModeAnswer(string answer) {

		if (answer.StartsWith("SCAN=") || answer.StartsWith("+SCAN=")) {

			ScanModeFlags scanModeFlags = ScanModeFlags.Enable;

			answer = answer.Substring(answer.IndexOf('=') + 1);

			string[] values = answer.Split(new char[] { ',' });

			foreach (string value in values) {

				switch (value.Trim()) {

					case "OFF":

						scanModeFlags = ScanModeFlags.Disable;

						break;

					case "AC":

						scanModeFlags |= ScanModeFlags.AC;

						break;

					case "ANT":

						scanModeFlags |= ScanModeFlags.Ant;

						break;

					case "RSSI":

						scanModeFlags |= ScanModeFlags.Rssi;

						break;

					case "DATA":

						scanModeFlags |= ScanModeFlags.Data;

						break;

					case "SHORT":

						scanModeFlags |= ScanModeFlags.Short;

						break;

					case "TYPE":

						scanModeFlags |= ScanModeFlags.Type;

						break;

					case "TEMPERATURE":

						scanModeFlags |= ScanModeFlags.Temperature;

						break;

					case "BEEP":

						scanModeFlags |= ScanModeFlags.Beep;

						break;

				}

			}

			ScanModeF = scanModeFlags;

			// Success is raised on the data line; OK only ends the wait, so OK without a data line
			// raises no event.
			TriggerEvent(true, RequestType.UpdateScanMode);

		}

		else if (answer.Equals("OK")) {

			WaitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("ERROR")) {

			TriggerEvent(false, RequestType.UpdateScanMode);

			WaitForConfirmation = RequestType.None;

		}

	}



	#endregion



	#region ISOSEL Commands



	/// <summary>
	/// The modes are found by substring anywhere in the line: "+ISOSEL=15,14A" gives { true, true,
	/// false } for ISO 15693, 14443A and 14443B. The result is stored at once, and the event waits
	/// for OK.
	/// </summary>
	private void ParseUpdateIsoModeAnswer(string answer) {

		if (answer.Contains("ISOSEL=")) {

			bool[] isoModes = new bool[3];

			if (answer.Contains("15"))

				isoModes[0] = true;

			if (answer.Contains("14A"))

				isoModes[1] = true;

			if (answer.Contains("14B"))

				isoModes[2] = true;

			IsoModes = isoModes;

		}

		else if (answer.Equals("OK")) {

			// For UpdateIsoMode, TriggerEvent sets IsoselectEnabled when IsoModes is known.
			TriggerEvent(true, RequestType.UpdateIsoMode);

			WaitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("ERROR")) {

			TriggerEvent(false, RequestType.UpdateIsoMode);

			WaitForConfirmation = RequestType.None;

		}

	}



	private void ParseIsoSelectionAnswer(string answer) {

		if (answer.Equals("OK")) {

			// NewIsoModes holds the selection SendRequest sent; IsoModes changes only on OK.
			IsoModes = NewIsoModes;

			TriggerEvent(true, RequestType.IsoSelection);

			WaitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("ERROR")) {

			TriggerEvent(false, RequestType.IsoSelection);

			WaitForConfirmation = RequestType.None;

		}

	}



	#endregion

	#region ANT Commands



	/// <summary>
	/// "+ANT=2/4" gives 4, the number after the slash; a line without a slash gives its first
	/// number.
	/// </summary>
	private void ParseUpdateAntennaCountAnswer(string answer) {

		if (answer.Contains("+ANT=")) {

			Regex regEx = new Regex(@"\d+/\d+");

			Match match = regEx.Match(answer);

			if (match.Success) {

				this.AntennaeCount = Convert.ToInt32(match.Value.Substring(match.Value.IndexOf('/') + 1));

				TriggerEvent(true, RequestType.UpdateAntennaCount);

			}

			else {

				regEx = new Regex(@"\d+");

				match = regEx.Match(answer);

				if (match.Success) {

					this.AntennaeCount = Convert.ToInt32(match.Value);

					TriggerEvent(true, RequestType.UpdateAntennaCount);

				}

			}

		}

		if (answer.Equals("OK")) {

			WaitForConfirmation = RequestType.None;

		}

		if (answer.StartsWith("ERROR")) {

			TriggerEvent(false, RequestType.UpdateAntennaCount);

			WaitForConfirmation = RequestType.None;

		}

	}



	#endregion



	#region INVENTORY Commands



	/// <summary>
	/// A line is parsed only when all six keys occur in it. Each field is then matched separately,
	/// and a single failed match discards the whole line.
	/// </summary>
	private void ParseUpdateTagInformationsAnswer(string answer) {

		if (answer.Contains("+UID=") && answer.Contains("BC") && answer.Contains("BS") && answer.Contains("DSFID")

		  && answer.Contains("AFI") && answer.Contains("IC")) {



			//DSFID=xx

			string dsfid = null;

			//AFI=xx

			string afi = null;

			//IC=x

			string ic = null;

			//UID=xxxxxxxxxxxxxxxx

			string uid = null;

			//BC=xxx

			short bc = 0;

			//BS=xxx

			short bs = 0;



			bool success = true;



			// The UID is the 16 upper-case hex digits after "+UID="; lower-case digits fail the
			// match.
			Regex regEx = new Regex(@"\+UID=[0-9ABCDEF]{16}");

			Match match = regEx.Match(answer);

			if (match.Success) {

				uid = match.Value.Substring(5);

			}

			else

				success = false;

			regEx = new Regex(@"BC=[0-9]+");

			match = regEx.Match(answer);

			if (match.Success) {

				// BC and BS go through Convert.ToInt16, so a value above 32767 throws; the
				// exception reaches the catch in MySerialPort_DataReceived, which reports it
				// through receivedErrorMessage.
				bc = Convert.ToInt16(match.Value.Substring(3));

			}

			else

				success = false;

			regEx = new Regex(@"BS=[0-9]+");

			match = regEx.Match(answer);

			if (match.Success) {

				bs = Convert.ToInt16(match.Value.Substring(3));

			}

			else

				success = false;

			regEx = new Regex(@"DSFID=[0-9]+");

			match = regEx.Match(answer);

			if (match.Success) {

				dsfid = match.Value.Substring(6);

			}

			else

				success = false;

			regEx = new Regex(@"AFI=[0-9]+");

			match = regEx.Match(answer);

			if (match.Success) {

				afi = match.Value.Substring(4);

			}

			else

				success = false;

			regEx = new Regex(@"IC=[0-9]+");

			match = regEx.Match(answer);

			if (match.Success) {

				ic = match.Value.Substring(3);

			}

			else

				success = false;



			if (success) {

				lock (tagInformationLock) {



					// The buffers are rebuilt only when some field differs, so repeated answers
					// for the same tag keep the memory and progress already read.
					if (this.TagInformation == null || this.TagInformation.Uid != uid ||

					  this.TagInformation.BlockCount != bc || this.TagInformation.BlockSize != bs ||

					  this.TagInformation.ApplicationFieldIdentifier != afi || this.TagInformation.DataStorageFormatIdentifier != dsfid ||

					  this.TagInformation.ManufacturerData != ic) {

						this.TagInformation = new TagSystemInformation();

						this.TagInformation.Uid = uid;

						this.TagInformation.BlockCount = bc;

						this.TagInformation.BlockSize = bs;

						this.TagInformation.ApplicationFieldIdentifier = afi;

						this.TagInformation.DataStorageFormatIdentifier = dsfid;

						this.TagInformation.ManufacturerData = ic;

						// With BC=28 and BS=4 the memory is 28 rows of 4 bytes, and the progress
						// array has 28 entries, each -1 for not yet read. A block count or size of
						// 0 leaves both null.
						if (this.TagInformation.BlockCount > 0 && this.TagInformation.BlockSize > 0) {

							this.TagMemory = new byte[this.TagInformation.BlockCount, this.TagInformation.BlockSize];

							this.TagMemoryReadWriteProgress = new short[tagInformation.BlockCount];

							for (int i = 0; i < this.TagMemoryReadWriteProgress.Length; i++)

								this.TagMemoryReadWriteProgress[i] = -1;

						}

						else {

							this.TagMemory = null;

							this.TagMemoryReadWriteProgress = null;

						}

					}

				}

				// Raised for every complete line, whether or not anything changed.
				TriggerEvent(true, RequestType.UpdateTagInformations);

			}

		}

		if (answer.Equals("OK")) {

			WaitForConfirmation = RequestType.None;

		}

		if (answer.StartsWith("ERROR")) {

			// An ERROR clears the tag information and both buffers before the failure event.
			this.TagInformation = null;

			this.TagMemory = null;

			this.TagMemoryReadWriteProgress = null;

			TriggerEvent(false, RequestType.UpdateTagInformations);

			WaitForConfirmation = RequestType.None;

		}

	}



	/// <summary>
	/// Fills the whole of TagMemory from one "+DATA n:" line; unlike the header in
	/// ParseReadTagMemory, this one needs the space.
	/// </summary>
	private void ParseGetTagMemoryBunchAnswer(string answer) {

		Regex regEx = new Regex(@"\+DATA \d+:");

		Match match = regEx.Match(answer);

		//Anzahl bytes

		if (match.Success) {

            lock (tagMemoryLock)

            {

                int byteCount = Convert.ToInt32(match.Value.Substring(6, match.Value.Length - 7));

                // The count must equal rows times columns. A partial read, or no TagMemory, drops
                // the line; the return also releases tagMemoryLock.
                if (TagMemory == null || byteCount != TagMemory.GetLength(0) * TagMemory.GetLength(1))

                    return;

                int indexOfData = answer.IndexOf(match.Value) + match.Value.Length;

                // Substring throws when the line holds fewer than byteCount characters; the
                // dispatcher catches the exception and reports it.
                string tagMemoryData = answer.Substring(indexOfData, byteCount);

                for (int i = 0; i < TagMemory.GetLength(0); i++)

                    for (int j = 0; j < TagMemory.GetLength(1); j++) {

                        try {

                            // The data is row-major, one character per byte: with 4-byte rows, row
                            // 2, column 1 is character 9. Convert.ToByte takes the character code;
                            // a code above 255 throws and is stored as 0.
                            TagMemory[i, j] = Convert.ToByte(tagMemoryData[i * TagMemory.GetLength(1) + j]);

                        } catch (Exception) {

                            TagMemory[i, j] = 0;

                        }

                    }

                // Every row is marked 2 (read) and the success event is raised from the data line;
                // OK only ends the wait.
                for (int i = 0; i < TagMemoryReadWriteProgress.Length; i++)

                    TagMemoryReadWriteProgress[i] = 2;



                OnReadTagMemorySuccessful();

            }



		}

		else if (answer.Equals("OK")) {

			WaitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("ERROR")) {

            lock (tagMemoryLock)

            {

			    // ERROR zeroes the memory and marks every row 0 (failed).
			    for (int i = 0; i < TagMemory.GetLength(0); i++)

				    for (int j = 0; j < TagMemory.GetLength(1); j++)

					    TagMemory[i, j] = 0;

			    for (int i = 0; i < TagMemoryReadWriteProgress.Length; i++)

				    TagMemoryReadWriteProgress[i] = 0;



			    OnReadTagMemoryFailed();

			    WaitForConfirmation = RequestType.None;

            }



		}

	}



	/// <summary>
	/// Fills row CurrentMemoryBlock, which SendRequest took from the request's first parameter.
	/// ReadTagMemoryHelper sends one such request per row and checks readTagMemoryBlockSuccess
	/// after each.
	/// </summary>
	private void ParseGetTagMemoryBlockAnswer(string answer) {

		if (answer.Contains("+DATA")) {

			lock (tagMemoryLock) {

				// A missing buffer or a row out of range drops the line, leaving
				// readTagMemoryBlockSuccess false as the helper set it.
				if (TagMemory == null || CurrentMemoryBlock < 0 || CurrentMemoryBlock >= TagMemory.GetLength(0))

					return;

				//„DATA:“ abschneiden

				string block = answer.Substring(answer.IndexOf(":") + 1);

				// The text after the first ':' must be exactly one row long; any other length
				// leaves the row and its progress unchanged.
				if (block.Length == TagMemory.GetLength(1)) {

					for (int i = 0; i < block.Length; i++) {

						try {

							TagMemory[CurrentMemoryBlock, i] = Convert.ToByte(block[i]);

						}

						catch (Exception) {

							TagMemory[CurrentMemoryBlock, i] = 0;

						}

					}

					// ReadTagMemoryHelper reads this flag once ProcessRequestAndWait returns; row
					// progress 2 means read.
					readTagMemoryBlockSuccess = true;

					TagMemoryReadWriteProgress[CurrentMemoryBlock] = 2;

					OnReadWriteTagMemRowProgress(new ReadWriteTagMemProgressEventArgs(currentMemoryBlock, true));

				}

			}

		}

		else if (answer.Equals("OK")) {

			WaitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("ERROR")) {

			lock (tagMemoryLock) {

				for (int i = 0; i < TagMemory.GetLength(1); i++)

					TagMemory[CurrentMemoryBlock, i] = 0;

			}

			// On ERROR the row is zeroed and marked 0 (failed); the progress event still reports a
			// read.
			TagMemoryReadWriteProgress[CurrentMemoryBlock] = 0;

			OnReadWriteTagMemRowProgress(new ReadWriteTagMemProgressEventArgs(currentMemoryBlock, true));

			WaitForConfirmation = RequestType.None;

		}

	}



	/// <summary>
	/// Counterpart of WriteTagMemoryHelper's loop: OK marks the row 1 (written) and ERROR marks it
	/// 0 (failed). writeTagMemoryBlockSuccess tells the helper whether to copy the row into its
	/// copy of TagMemory.
	/// </summary>
	private void ParseWriteTagMemoryBlockAnswer(string answer) {

		if (answer.Equals("OK")) {

			TagMemoryReadWriteProgress[CurrentMemoryBlock] = 1;

			OnReadWriteTagMemRowProgress(new ReadWriteTagMemProgressEventArgs(currentMemoryBlock, false));

			// requestInfoLock keeps together the UID and BlocksToLock that WriteTagMemoryHelper
			// set as a pair. When this row is marked for locking, a lock request is queued at high
			// priority, so it goes out before waiting default requests such as the next row's
			// write.
			lock (requestInfoLock) {

				if (!string.IsNullOrEmpty(this.RequestAssociatedUid) && this.RequestBlocksToLock != null && this.RequestBlocksToLock.Length > this.currentMemoryBlock && this.RequestBlocksToLock[this.currentMemoryBlock])

					this.LockTransponderBlock(this.RequestAssociatedUid, this.currentMemoryBlock);

			}

			WaitForConfirmation = RequestType.None;

			writeTagMemoryBlockSuccess = true;

		}

		else if (answer.StartsWith("ERROR")) {

			TagMemoryReadWriteProgress[CurrentMemoryBlock] = 0;

			OnReadWriteTagMemRowProgress(new ReadWriteTagMemProgressEventArgs(currentMemoryBlock, false));

			WaitForConfirmation = RequestType.None;

			writeTagMemoryBlockSuccess = false;

		}

	}



	/// <summary>
	/// Inventory lines carry "UID=" followed by 16 characters, and "RSSI=" with the value, '/' and
	/// a one-digit antenna: "RSSI=45/2" gives RSSI 45 on antenna 2. Each line goes to AddRfidTag;
	/// OK ends the scan.
	/// </summary>
	private void ParseInventoryScanAnswer(string answer) {

		if (answer.Contains("UID=")) {

			//UID=xxxxxxxxxxxxxxxx

			string uid;

			//RSSI=XX/Y

			short rssi = -1;

			short ant = -1;

			uid = answer.Substring(answer.IndexOf("UID=") + 4);

			uid = uid.Substring(0, 16);

			string temp = answer.Substring(answer.IndexOf("RSSI=") + 5);

			string rssiStr = temp.Substring(0, temp.IndexOf("/"));

			string antStr = temp.Substring(temp.IndexOf("/") + 1, 1);

			rssi = short.Parse(rssiStr);

			ant = short.Parse(antStr);

			AddRfidTag(uid, rssi, 0, ant, null, 0, "", 0);

		}

		else if (answer.Equals("OK")) {

			WaitForConfirmation = RequestType.None;

			OnInventoryScanComplete();

		}

	}



	#endregion



	#region RF Commands



	private void ParseUpdateHfFieldStatusAnswer(string answer) {

		// "+RF=1" or "+RF:1"; the number after the four-character prefix becomes HfFieldStatus.
		if (answer.Contains("+RF=") || answer.Contains("+RF:")) {

			Regex regEx = new Regex(@"\+RF[:=][0-9]+");

			Match match = regEx.Match(answer);

			if (match.Success) {

				HfFieldStatus = Convert.ToInt16(match.Value.Substring(4));

				OnHfFieldStatusUpdateSuccessful();

			}

		}

		else if (answer.Equals("OK")) {

			waitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("ERROR")) {

			OnHfFieldStatusUpdateFailed();

			waitForConfirmation = RequestType.None;

		}

	}



	private void ParseChangeHfFieldStatusAnswer(string answer) {

		if (answer.Equals("OK")) {

			// SendRequest stored newHfFieldStatusToSet; HfFieldStatus changes only when the reader
			// confirms with OK.
			HfFieldStatus = newHfFieldStatusToSet;

			OnChangeHfFieldStatusSuccessful();

			waitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("ERROR")) {

			OnChangeHfFieldStatusFailed();

			waitForConfirmation = RequestType.None;

		}

	}



	private void ParseSetHfPowerAnswer(string answer) {

		if (answer.Equals("OK")) {

			OnSetHfPowerSuccessful();

			waitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("ERROR")) {

			OnSetHfPowerFailed();

			waitForConfirmation = RequestType.None;

		}

	}



	#endregion



	#region BEEP Commands



	private void ParsePlaySoundAnswer(string answer) {

		if (answer.Equals("OK")) {

			OnPlaySoundSuccessful();

			waitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("ERROR")) {

			OnPlaySoundFailed();

			waitForConfirmation = RequestType.None;

		}

	}



	#endregion



	#region ISO 14443A Commands



	/// <summary>
	/// The "+TRANSCEIVE=" line is kept as hex text in requestAnswer, which SendRequest cleared, and
	/// decoded on OK: "0A1B" gives { 0x0A, 0x1B }. A pair that is not hex stays 0, a trailing odd
	/// digit is dropped, and OK without a data line fails.
	/// </summary>
	private void ParseTransceiveIso14443AAnswer(string answer) {

		if (answer.Equals("OK")) {

			if (requestAnswer != null) {

				byte[] receivedData = new byte[requestAnswer.ToString().Length / 2];

				for (int i = 0; i < requestAnswer.ToString().Length; i += 2) {

					try {

						receivedData[i / 2] = byte.Parse(requestAnswer.ToString().Substring(i, 2), NumberStyles.HexNumber);

					}

					catch (Exception) {

					}

				}

				OnTransceiveIso14443ASuccessful(new ByteArrayEventArgs(receivedData));

			} else {

				OnTransceiveIso14443AFailed();

			}

			waitForConfirmation = RequestType.None;

		}

		else if (answer.Equals("ERROR")) {

			OnTransceiveIso14443AFailed();

			waitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("+TRANSCEIVE=") && answer.Length > 12) {

			// Twelve characters is the length of "+TRANSCEIVE="; a line with nothing after it is
			// ignored.
			requestAnswer = answer.Substring(12);

		}

	}



	private void ParseSelectIso14443AAnswer(string answer) {

		if (answer.Equals("OK")) {

			OnSelectIso14443ASuccessful();

			waitForConfirmation = RequestType.None;

		}

		else if (answer.Equals("ERROR")) {

			OnSelectIso14443AFailed();

			waitForConfirmation = RequestType.None;

		}

	}



	#endregion



	#region System Informations Commands



	/// <summary>
	/// Collects the serial number and firmware lines until OK, which raises the success event. A
	/// line containing "S/N" is taken as the serial line even if it also contains "FW".
	/// </summary>
	private void ParseUpdateReaderInformationsAnswer(string answer) {

		if (answer.Contains("S/N")) {

			Regex regEx = new Regex(@"S/N [0-9]+");

			Match match = regEx.Match(answer);

			if (match.Success) {

				// "S/N 12345" gives "12345".
				SerialNumber = match.Value.Substring(4);

			}

		}

		else if (answer.Contains("FW")) {

			Regex regEx = new Regex(@"FW [0-9]+(\.[0-9]+)?");

			Match match = regEx.Match(answer);

			if (match.Success) {

				// "FW 2.06" gives "2.06"; the optional group allows a single dot part.
				this.FirmwareVersion = match.Value.Substring(3);

			}



			if (answer.Contains(',')) {

				// After the first comma, two characters (the comma and a space) are skipped, and
				// "Build 15" then gives "15". What follows the next comma and space becomes
				// FirmwareDate, or "" if there is none.
				answer = answer.Substring(answer.IndexOf(',') + 2);

				regEx = new Regex(@"Build [0-9]+");

				match = regEx.Match(answer);

				if (match.Success) {

					this.FirmwareBuild = match.Value.Substring(6);

				}

				if (answer.Contains(',')) {

					FirmwareDate = answer.Substring(answer.IndexOf(',') + 2);

				}

				else {

					this.FirmwareDate = "";

				}



			}

		}

		else if (answer.Equals("OK")) {

			this.OnGetReaderInformationsSuccessful();

			waitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("ERROR")) {

			OnGetReaderInformationsFailed();

			waitForConfirmation = RequestType.None;

		}

	}



	#endregion



	#region ANT Switch Commands



	private void ParseActivateAntennaAnswer(string answer) {

		if (answer.Equals("OK")) {

			OnActivateAntennaSuccessful();

			waitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("ERROR")) {

			OnActivateAntennaFailed();

			waitForConfirmation = RequestType.None;

		}

	}



	#endregion



	#region Update Handling



	/// <summary>
	/// Called for each received byte while UpdateInProgress, with dispatchLock held; the bytes are
	/// the boot loader's control answers. UpdateFirmware sets updateStep to 1 and sends 0x18 to
	/// start.
	/// </summary>
	private void InterpretUpdateCommand(byte answer) {

		switch (answer) {

			//CAN 24

			case 0x18:

				// The first CAN starts the transfer at packet 0 and moves to step 2; each later
				// CAN asks for the next packet.
				if (this.updateStep == 1) {

					CurrentUpdatePacket = 0;

					this.updateStep = 2;

					sendUpdatePacket();

				}

				else {

					CurrentUpdatePacket++;

					this.sendUpdatePacket();

				}

				break;

			//CR 13

			case 0x0D:

				// Packets are 4 bytes. For 10 bytes of firmware, after packet 1 (8 < 10) only
				// progress is raised; after packet 2 (12 is not below 10) the transfer is done.
				if ((CurrentUpdatePacket + 1) * 4 < firmware.Length) {

					this.OnUpdateProgressChanged();

				}

				else {

					// CloseSerialPort also sets closed, which ends RequestWorker, so this instance
					// sends no further requests.
					CloseSerialPort();

					this.OnUpdateProgressChanged();

					this.OnUpdatedSuccessful();

					UpdateInProgress = false;

				}

				break;

			//EOT 4

			case 0x04:

				// EOT ends the update as failed. With UpdateInProgress false, RequestWorker takes
				// requests again and received bytes go back to the line buffer.
				this.OnUpdatedFailed();

				UpdateInProgress = false;

				break;

			//NUL 0

			case 0x00:

				// NUL calls sendUpdatePacket again without moving CurrentUpdatePacket.
				this.sendUpdatePacket();

				break;

			// Any other byte is ignored.
			default:

				break;

		}

	}



	#endregion



	#region Common RE Commands



	/// <summary>
	/// With switchMode true this is the final step of the HID switch; SendRequest already cleared
	/// switchModeRegisterRead when it sent the reset. A failed plain reset raises no event.
	/// </summary>
	private void ParseReaderResetAnswer(string answer, bool switchMode) {

		if (answer.Equals("OK")) {

			waitForConfirmation = RequestType.None;

			if (switchMode)

				OnSwitchModeSuccessful();

			else

				OnReaderResetSuccessful();

		}

		else if (answer.StartsWith("ERROR")) {

			waitForConfirmation = RequestType.None;

			if (switchMode)

				OnSwitchModeFailed();



		}

	}





	/// <summary>
	/// "+CHALLENGE=" is 11 characters. The text after it is kept and passed on at OK; OK without it
	/// fails.
	/// </summary>
	private void ParseGetChallengeAnswer(string answer) {

		if (answer.Equals("OK")) {

			if (this.RequestAnswer != null)

				OnGetChallengeSuccessful(new StringEventArgs(this.RequestAnswer.ToString()));

			else

				OnGetChallengeFailed();

			waitForConfirmation = RequestType.None;

		}

		else if (answer.Equals("ERROR")) {

			OnGetChallengeFailed();

			waitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("+CHALLENGE=") && answer.Length > 11) {

			this.RequestAnswer = answer.Substring(11);

		}

	}





	private void ParseChangeBatteryChargeStateAnswer(string answer) {

		if (answer.Equals("OK")) {

			OnChangeBatteryChargeStateSuccessful();

			waitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("ERROR")) {

			OnChangeBatteryChargeStateFailed();

			waitForConfirmation = RequestType.None;

		}



	}

	private void ParseChangeBatteryChargeCurrentAnswer(string answer) {

		if (answer.Equals("OK")) {

			OnChangeBatteryCurrentSuccessful();

			waitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("ERROR")) {

			OnChangeBatteryCurrentFailed();

			waitForConfirmation = RequestType.None;

		}



	}



	/// <summary>
	/// "+PC_FUEL_VOLT=" is 14 characters. The value is reported from the data line itself, and a
	/// value that does not convert is dropped without a failure event.
	/// </summary>
	private void ParseGetBatteryVoltageAnswer(string answer) {

		if (answer.Equals("OK")) {

			waitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("ERROR")) {

			OnGetBatteryVoltageFailed();

			waitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("+PC_FUEL_VOLT=") && answer.Length > 14) {

			try {

				int voltage = Convert.ToInt32(answer.Substring(14));

				OnGetBatteryVoltageSuccessful(new IntegerEventArgs(voltage));

			}

			catch {

			}

		}



	}



	/// <summary>
	/// Same pattern as the voltage, with the 13-character "+PC_FUEL_CUR=" and an optional sign.
	/// </summary>
	private void ParseGetBatteryCurrentAnswer(string answer) {

		if (answer.Equals("OK")) {

			waitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("ERROR")) {

			OnGetBatteryCurrentFailed();

			waitForConfirmation = RequestType.None;

		}

		else if (answer.StartsWith("+PC_FUEL_CUR=") && answer.Length > 13) {

			try {

				int current = Convert.ToInt32(answer.Substring(13).TrimStart('-'));

				// Character 13 may be the sign. The digits after it are parsed on their own and
				// then negated, so "-250" gives -250.
				if (answer[13] == '-')

					OnGetBatteryCurrentSuccessful(new IntegerEventArgs(-current));

				else

					OnGetBatteryCurrentSuccessful(new IntegerEventArgs(current));

			}

			catch {

			}

		}



	}



	#endregion



	#endregion







	#endregion

}



}
