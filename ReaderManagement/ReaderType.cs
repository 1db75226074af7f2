/*
 * Describes a reader kind by name and search string, with flags for sound playback, HF power
 * setting and battery display. The parameterless constructor gives null strings and all flags
 * false, and the four-argument one sets displayBatteryState to false. Clone makes a shallow
 * MemberwiseClone; since the members are only strings and bools, the copy shares nothing mutable.
 */
using System;

namespace ReaderManagement
{
    public class ReaderType : ICloneable
    {
        #region Konstruktoren
        public ReaderType() : this(null, null, false, false, false)
        {
            
        }

        public ReaderType(string name, string searchString, bool allowSoundPlay, bool allowHfPowerSet)
            : this(name, searchString, allowSoundPlay, allowHfPowerSet, false)
        {
            
        }

        public ReaderType(string name, string searchString, bool allowSoundPlay, bool allowHfPowerSet, bool displayBatteryState)
        {
            Name = name;
            SearchString = searchString;
            AllowSoundPlay = allowSoundPlay;
            AllowHfPowerSet = allowHfPowerSet;
            DisplayBatteryState = displayBatteryState;
        }
        #endregion

        public object Clone()
        {
            return MemberwiseClone();
        }

        #region Properties
        public String Name { get; set; }

        public String SearchString { get; set; }

        public bool AllowSoundPlay { get; set; }

        public bool AllowHfPowerSet { get; set; }

        public bool DisplayBatteryState { get; set; }
        #endregion

    }
}
