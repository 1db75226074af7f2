namespace TagToImage
{
    /// <summary>
    /// Saved layout of one antenna within a ReaderConfig: its number, whether it is selected, and
    /// its free-view and grid positions. A position that is not set is NaN.
    /// </summary>
    public class AntennaConfig
    {
        /// <summary>
        /// A new antenna starts selected and unplaced, as a new AntennaItem does.
        /// </summary>
        public AntennaConfig(int number)
            : this(number, true, false, false, double.NaN, double.NaN, double.NaN, double.NaN)
        {
        }

        public AntennaConfig(int number, bool isSelected, bool hasPosition, bool hasPositionOnGrid, double positionLeft, double positionTop, double gridPositionLeft, double gridPositionTop)
        {
            this.Number = number;
            this.IsSelected = isSelected;
            this.HasPosition = hasPosition;
            this.HasPositionOnGrid = hasPositionOnGrid;
            this.PositionLeft = positionLeft;
            this.PositionTop = positionTop;
            this.GridPositionLeft = gridPositionLeft;
            this.GridPositionTop = gridPositionTop;
        }

        public int Number { get; set; }

        public bool IsSelected { get; set; }

        public bool HasPosition { get; set; }

        public bool HasPositionOnGrid { get; set; }

        public double PositionLeft { get; set; }

        public double PositionTop { get; set; }

        public double GridPositionLeft { get; set; }

        public double GridPositionTop { get; set; }
    }
}
