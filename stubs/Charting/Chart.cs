// Stand-in for the WPF Toolkit's charting assembly (System.Windows.Controls.DataVisualization.Toolkit),
// which NuGet does not serve here. It holds only what TagToImage's MainWindow.xaml uses: a Chart
// whose content is LineSeries, each drawing the points of its ItemsSource (x from IndependentValuePath,
// y from DependentValuePath) as a line, all series on one pair of axes scaled to the chart's size.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls.DataVisualization.Charting
{
    /// <summary>
    /// This stub draws only a gray frame and the lines and dots of each series. Unlike the WPF
    /// Toolkit Chart, which is a templated control, it shows no title, legend or axes.
    /// </summary>
    [ContentProperty("Series")]
    public class Chart : FrameworkElement
    {
        /// <summary>
        /// Series colours come from this fixed list of four and repeat from the fifth series on;
        /// the toolkit takes them from the chart's Palette.
        /// </summary>
        private static readonly Brush[] seriesBrushes = { Brushes.Blue, Brushes.Red, Brushes.Green, Brushes.Orange };

        public Chart()
        {
            Series = new ObservableCollection<LineSeries>();
            Series.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null)
                    foreach (LineSeries series in e.NewItems)
                        series.Owner = this;
                InvalidateVisual();
            };
        }

        public ObservableCollection<LineSeries> Series { get; private set; }

        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Brushes.Transparent, new Pen(Brushes.Gray, 1), new Rect(0, 0, ActualWidth, ActualHeight));
            double minX = double.MaxValue, maxX = double.MinValue, minY = double.MaxValue, maxY = double.MinValue;
            foreach (LineSeries series in Series)
                foreach (Point p in series.GetPoints())
                {
                    minX = Math.Min(minX, p.X); maxX = Math.Max(maxX, p.X);
                    minY = Math.Min(minY, p.Y); maxY = Math.Max(maxY, p.Y);
                }
            if (minX > maxX)
                return;
            double spanX = maxX > minX ? maxX - minX : 1, spanY = maxY > minY ? maxY - minY : 1;
            for (int i = 0; i < Series.Count; i++)
            {
                Pen pen = new Pen(seriesBrushes[i % seriesBrushes.Length], 1.5);
                Point? last = null;
                foreach (Point p in Series[i].GetPoints())
                {
                    Point screen = new Point((p.X - minX) / spanX * ActualWidth, ActualHeight - (p.Y - minY) / spanY * ActualHeight);
                    if (last != null)
                        dc.DrawLine(pen, last.Value, screen);
                    dc.DrawEllipse(pen.Brush, null, screen, 2, 2);
                    last = screen;
                }
            }
        }
    }

    public class LineSeries : DependencyObject
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(LineSeries), new PropertyMetadata(null, OnItemsSourceChanged));

        internal Chart Owner { get; set; }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string IndependentValuePath { get; set; }

        public string DependentValuePath { get; set; }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LineSeries series = (LineSeries)d;
            if (e.OldValue is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= series.ItemsChanged;
            if (e.NewValue is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += series.ItemsChanged;
            series.ItemsChanged(null, null);
        }

        private void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Owner != null)
                Owner.InvalidateVisual();
        }

        internal System.Collections.Generic.IEnumerable<Point> GetPoints()
        {
            if (ItemsSource == null)
                yield break;
            foreach (object item in ItemsSource)
                yield return new Point(ValueOf(item, IndependentValuePath), ValueOf(item, DependentValuePath));
        }

        private static double ValueOf(object item, string path)
        {
            object value = path == null ? item : item.GetType().GetProperty(path).GetValue(item);
            return Convert.ToDouble(value);
        }
    }
}
