using System.Windows.Controls;
using SnapWpfLibrary.AppWindowSnap.MVVM.ViewModel;

namespace SnapWpfLibrary.AppWindowSnap.MVVM.View
{
    /// <summary>
    /// One zone of a band canvas; the band sets its Width and Height, which its hit tests use,
    /// and holds the brushes it is drawn with.
    /// </summary>
    public partial class Zone : UserControl
    {
        private readonly ZoneViewModel viewModel;

        public Zone(ZoneViewModel _viewModel)
        {
            InitializeComponent();

            viewModel = _viewModel;
            this.DataContext = viewModel;
        }

        public ZoneViewModel GetViewModel()
        {
            return viewModel;
        }

        public void UpdateHighlightStatus(bool status)
        {
            ZoneBorder.SetResourceReference(Border.BackgroundProperty, status ? "DisplayHighlightedColor" : "DisplayNormalColor");
        }
    }
}
