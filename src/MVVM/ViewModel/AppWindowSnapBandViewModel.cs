using System.ComponentModel;
using System.Windows;
using SnapWpfLibrary.AppWindowSnap.MVVM.Model;

namespace SnapWpfLibrary.AppWindowSnap.MVVM.ViewModel
{
    /// <summary>
    /// Sizes of the band's five canvases. The previews are landscape (16:9) for a horizontal
    /// display and portrait for a vertical one; five of them side by side fit the default
    /// 591 x 120 band.
    /// </summary>
    public class AppWindowSnapBandViewModel : INotifyPropertyChanged
    {
        private const double PreviewLongSide = 112;
        private const double PreviewShortSide = 63;

        private WorkingAreaOrientation orientation = WorkingAreaOrientation.Horizontal;

        public event PropertyChangedEventHandler? PropertyChanged;

        public WorkingAreaOrientation Orientation
        {
            get { return orientation; }
            set
            {
                orientation = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Orientation)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LayoutWidth)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LayoutHeight)));
            }
        }

        public double LayoutWidth => orientation == WorkingAreaOrientation.Horizontal ? PreviewLongSide : PreviewShortSide;

        public double LayoutHeight => orientation == WorkingAreaOrientation.Horizontal ? PreviewShortSide : PreviewLongSide;

        public Thickness DisplaysSettingsCanvasMargin { get; } = new Thickness(6);
    }
}
