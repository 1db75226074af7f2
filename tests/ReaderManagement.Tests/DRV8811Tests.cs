/*
 * Tests the DRV8811 motor driver against the board script run by StandIn. It covers finding the
 * board in the FTDI device list, moving, a refused setting followed by an accepted one, and
 * settings loaded from a file. The board writes its state as JSON to the file passed to it, which
 * BoardState reads. The driver's answers come as events, awaited through TaskCompletionSource with
 * a timeout.
 */
using System.Text.Json;
using FTD2XX_NET;
using ReaderManagement.Devices.DRV8811EVM;
using Xunit;

namespace ReaderManagement.Tests
{
	/// <summary>
	/// DRV8811 on the stand-in board (stubs/MotorBoard) found through the stand-in FTDI wrapper
	/// (stubs/FTD2XX_NET). One class, so the FTDI device setting is not shared with parallel tests.
	/// </summary>
	[CollectionDefinition("DRV8811", DisableParallelization = true)]
	public class DRV8811Collection {}

	[Collection("DRV8811")]
	public class DRV8811Tests
	{
		/// <summary>
		/// Rereads the state file every 20 ms until `until` accepts the parsed state or 5 s have
		/// passed. An empty file is one not written yet and is waited on. After the deadline the
		/// last state is returned, so the caller's assertion shows what the board held.
		/// </summary>
		private static JsonElement BoardState(string path, Func<JsonElement, bool> until)
		{
			var deadline = DateTime.Now.AddSeconds(5);
			while (true)
			{
				var text = File.ReadAllText(path);
				if (text.Length == 0 && DateTime.Now <= deadline)
				{
					Thread.Sleep(20);
					continue;
				}
				var state = JsonDocument.Parse(text).RootElement;
				if (until(state) || DateTime.Now > deadline)
					return state;
				Thread.Sleep(20);
			}
		}

		[Fact]
		public void CreateFindsTheBoardByDescriptionAndSerialPrefix()
		{
			using var board = new StandIn("MotorBoard/motorboard.py");
			// Each of these entries matches on only one of the description and the serial prefix,
			// so neither is picked. The third entry differs in case from the first description and
			// is still found.
			var others = "Stepper motor control|ABC001|/dev/null;USB Serial Port|KTS002|/dev/null";
			Environment.SetEnvironmentVariable(FTDI.DEVICES_VARIABLE, others + ";stepper MOTOR control|KTS003|" + board.PortName);
			var drv = DRV8811.CreateDRV8811(null, null, false);
			Assert.Equal(board.PortName, drv.PortName);
			drv.CloseSerialPort();

			Environment.SetEnvironmentVariable(FTDI.DEVICES_VARIABLE, others);
			// Without the matching entry no board is found and the result is null.
			Assert.Null(DRV8811.CreateDRV8811(null, null, false));
		}

		[Fact]
		public async Task MoveStepsIsAcknowledged()
		{
			var statePath = Path.GetTempFileName();
			using var board = new StandIn("MotorBoard/motorboard.py", statePath);
			var drv = DRV8811.CreateDRV8811(board.PortName, null, null, false);
			var moved = new TaskCompletionSource<bool>();
			// TrySetResult keeps the first answer and ignores any later one.
			drv.moveSteps += (s, e) => moved.TrySetResult(e.Success);

			drv.MoveStepCount = 300;
			drv.StartMoveSteps();

			Assert.True(await moved.Task.WaitAsync(TimeSpan.FromSeconds(5)));
			Assert.Equal(300, BoardState(statePath, s => s.GetProperty("position").GetInt32() == 300).GetProperty("position").GetInt32());
			drv.CloseSerialPort();
			board.Dispose();
			File.Delete(statePath);
		}

		[Fact]
		public async Task ASettingAfterARefusedOneIsAccepted()
		{
			using var board = new StandIn("MotorBoard/motorboard.py", "--refuse-first");
			var drv = DRV8811.CreateDRV8811(board.PortName, null, null, false);
			var refused = new TaskCompletionSource<DRV8811.RequestEventArgs>();
			var accepted = new TaskCompletionSource<bool>();
			// The first answer fills refused; any later one finds it already set and goes to
			// accepted.
			drv.currentVRefChanged += (s, e) => { if (!refused.TrySetResult(e)) accepted.TrySetResult(e.Success); };

			drv.SetCurrentVRef(1.0);
			drv.SetCurrentVRef(2.0);

			var failure = await refused.Task.WaitAsync(TimeSpan.FromSeconds(15));
			Assert.False(failure.Success);
			// Obj carries the value of the refused request, 1.0, which shows the first call was
			// the one refused.
			Assert.Equal(1.0, failure.Obj);
			Assert.True(await accepted.Task.WaitAsync(TimeSpan.FromSeconds(15)));
			drv.CloseSerialPort();
		}

		[Fact]
		public void ConfigFromFileSendsCurrentAndMotorControls()
		{
			var statePath = Path.GetTempFileName();
			var appPath = Directory.CreateTempSubdirectory().FullName;
			File.WriteAllText(Path.Combine(appPath, "MotorConfig.xml"),
				"<Config><DRV8811Config MotorState=\"Enabled\" MotorDirection=\"Reverse\" MotorSteps=\"1/4\" " +
				"MotorSynchRecirculation=\"Disabled\" CurrentVref=\"1.0\" /></Config>");
			using var board = new StandIn("MotorBoard/motorboard.py", statePath);

			// The last argument true loads the MotorConfig.xml written to appPath while the driver
			// is created, so the board state below comes from that file.
			var drv = DRV8811.CreateDRV8811(board.PortName, null, appPath, true);

			var state = BoardState(statePath, s => s.GetProperty("enabled").GetBoolean());
			// The file's CurrentVref of 1.0 arrives at the board as 1638, and MotorSteps "1/4"
			// arrives as Quarter.
			Assert.Equal(1638, state.GetProperty("current").GetInt32());
			Assert.Equal("Reverse", state.GetProperty("direction").GetString());
			Assert.Equal("Quarter", state.GetProperty("stepMode").GetString());
			Assert.False(state.GetProperty("synchRecirculation").GetBoolean());

			// A missing file is reported as BackupErrors.FileNotFound through the nullable result.
			Assert.Equal(DRV8811.BackupErrors.FileNotFound, drv.SetConfigFromFile(Path.Combine(appPath, "none.xml")).Value);
			drv.CloseSerialPort();
			board.Dispose();
			File.Delete(statePath);
			Directory.Delete(appPath, true);
		}
	}
}
