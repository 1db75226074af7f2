using System;
using System.Collections.Generic;
using System.Drawing;

namespace ReaderManagement
{
    /// <summary>
    /// Class to configure the readers in a reader list
    /// </summary>
    public class ReaderConfig : ICloneable
    {
        /// <summary>
        /// constructor
        /// </summary>
        public ReaderConfig()
        {
            ProfileName = null;
            // SerialNumbers starts as an empty list and never as null, so callers may add or
            // enumerate without a null check.
            SerialNumbers = new List<string>();
            // -1 means all antennas, per the AntennaCount rule below.
            AntennaCount = -1;
            // The arrays stay null until assigned, so callers must check them before indexing.
            ListSelection = null;
            Positions = null;
            GridPositions = null;
            // -1 marks the grid dimension, spacing and margin as not yet set.
            GridDimension = new Point(-1, -1);
            GridSpacing = -1;
            GridMargin = new Point(-1, -1);
        }


        /// <summary>
        /// Name of selected profile
        /// </summary>
        public string ProfileName { get; set; }

        /// <summary>
        /// List of reader serial numbers
        /// </summary>
        public List<string> SerialNumbers { get; set; }

        /// <summary>
        /// Number of connected antennas per reader
        /// -1 means all, 0 none otherwise 1..8
        /// </summary>
        public int AntennaCount { get; set; }

        /// <summary>
        /// List of selected/deselected readers
        /// </summary>
        public bool[] ListSelection { get; set; }

        /// <summary>
        /// List of reader positions
        /// </summary>
        public Point[] Positions { get; set; }

        /// <summary>
        /// List of readers who can be placed in the grid
        /// </summary>
        public Point[] GridPositions { get; set; }

        /// <summary>
        /// Dimensions of grid
        /// </summary>
        public Point GridDimension { get; set; }

        /// <summary>
        /// Spacing of the grid readers
        /// </summary>
        public double GridSpacing { get; set; }

        /// <summary>
        /// Margins for the grid readers
        /// </summary>
        public Point GridMargin { get; set; }

        /// <summary>
        /// create a shallow copy of the instance
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // MemberwiseClone copies references, so the copy shares SerialNumbers, ListSelection,
            // Positions and GridPositions with this instance. Changing an element of one of them
            // changes both, while assigning a new list or array affects only one.
            // Point values and the scalar fields are copied, so changing them on the copy leaves
            // the source untouched.
            return this.MemberwiseClone();
        }

    }
}
