/*
 * Motor settings stored as bytes. Their values use separate bits, so one member from each enum can
 * be ORed into a byte without overlap.
 */
using System;

namespace ReaderManagement.Devices.DRV8811EVM
{
    public enum MotorDirections : byte
    {
        Forward = 0x08,
        Reverse = 0x00
    }

    public enum MotorStates : byte
    {
        Enabled = 0x00,
        Disabled = 0x01
    }

    public enum MotorSteps : byte
    {
        /// <summary>
        /// Step sizes share bits 0x70, and Full sets only 0x40.
        /// </summary>
        Full = 0x40,
        Half = 0x60,
        Quarter = 0x50,
        Eighth = 0x70
    }

    public enum MotorSynchRecirculations : byte
    {
        Enabled = 0x00,
        Disabled = 0x80
    }
}
