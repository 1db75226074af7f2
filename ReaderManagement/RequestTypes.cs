/*
 * Enumerations naming request kinds for general, Selretec and Scemtec readers, the status of each
 * memory byte, and changes to reader and tag lists. No member has an explicit value, so each enum
 * counts up from zero in declaration order.
 */
namespace ReaderManagement
{
	/// <summary>
	/// WriteDisplay ends the list at 76. Adding a member anywhere but the end renumbers every
	/// member after it.
	/// </summary>
	public enum RequestType
	{
		None,
		ChangeScanMode,
		ChangeScanModeFlags,
		ResetScanMode,
		UpdateScanMode,
		UpdateAntennaCount,
		UpdateTagInformations,
		GetTagMemoryBlock,
		GetTagMemoryBunch,
		WriteTagMemoryBlock,
		InventoryScan,
		UpdateHfFieldStatus,
		ChangeHfFieldStatus,
		PlaySound,
		UpdateReaderInformations,
		SetHfPower,
		ActivateAntenna,
		IsoSelection,
		UpdateIsoMode,
		Reflect,
		ReadRegister,
		WriteRegister,
		ReadConfigRegister,
		WriteConfigRegister,
		ReaderReset,
		SwitchMode,
		SwitchModeRead,
		SwitchModeWrite,
		SwitchModeReset,
		PWBurst1,
		PWBurst2,
		CarrierOff,
		MSPAccess,
		GetLEDStateSingle,
		GetLEDStateMulti,
		SetLEDState,
		ReadTagMemory,
		WriteTagMemory,
		GetChallenge,
		TrfStandby,
		TrfWakeUp,
		EMVcoTest,
		ChangeBatteryChargeState,
		GetBatteryChargeState,
		ChangeBatteryChargeCurrent,
		GetBatteryVoltage,
		GetBatteryCapacity,
		GetBatteryCurrent,
		GetBatteryPercent,
		GetBatteryTimeRemaining,
		SetSigningKey,
		SignTransponder,
		VerifyTransponder,
		LockTransponderBlock,
		GetTransponderLockState,
		FillLevelCalibration,
		GetFillLevel,
		WriteNdef,
		Iso14443ATransceive,
		Iso14443ASelect,
		SetWriteTagToMemoryState,
		GetWriteTagToMemoryState,
		ReadTagFromMemory,
		ReadAllTagsFromMemory,
		ClearReaderMemory,
		GetReaderMemorySize,
		SetWriteTagToMemoryMode,
		GetWriteTagToMemoryMode,
		SetWritePrepare,
		GetWritePrepare,
		ClearWritePrepare,
		WritePrepare,
		SetDeviceTime,
		GetDeviceTime,
		SetOptionFlag,
		GetOptionFlag,
		WriteDisplay
	}

	/// <summary>
	/// Zero-valued None is what an unassigned field of this type holds.
	/// </summary>
	public enum SelretecRequestType
	{
		None,
		SetConfigRegister,
		GetConfigRegister,
		ResetRFController
	}

	public enum ScemtecRequestType
	{
		None,
		CreateGetInventory,
		SetAntennaMux,
		RestoreAntennaMux,
		GetRfPower,
		SetRfPower,
		RestoreRfPower
	}

	/// <summary>
	/// Default is zero, so a newly allocated status array starts with every entry set to Default.
	/// </summary>
	public enum MemoryByteStatus
	{
		Default,
		ReadError,
		ReadOk,
		WriteError,
		WriteOk,
		Reading,
		Erasing
	}

	public enum ReaderListAction
	{
		ReaderAdded,
		ReaderRemoved
	}

	/// <summary>
	/// TagAdded is zero, which is the type's default value.
	/// </summary>
	public enum TagListAction
	{
		TagAdded,
		TagRemoved,
		TagUpdated
	}
}
