/*
 * A transparent topmost overlay placed from its view model's pixel rectangle, showing a display's
 * ID and switching its colours between highlighted and normal. The owner must call
 * SetIsAllowClose(true) before Close, or closing is cancelled.
 */
using DdmLibrary;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using SnapWpfLibrary.AppWindowSnap;
using SnapWpfLibrary.AppWindowSnap.MVVM.ViewModel;
using SnapWpfLibrary.Win32API;

namespace SnapWpfLibrary.AppWindowSnap.MVVM.View
{
    public partial class IdentifyDisplayWindow : Window
    {
        IntPtr windowHandle;
        IdentifyDisplayWindowViewModel dwViewModel;
        bool isAllowClose = false;
        bool isHighlight = false;

        /// <summary>
        /// The window is moved to the view model's rectangle through its native handle; the XAML
        /// binds its text to idwViewModel.ID on the anonymous DataContext object.
        /// </summary>
        public IdentifyDisplayWindow(IdentifyDisplayWindowViewModel _IdentifyDisplayWindowViewModel)
        {
            InitializeComponent();

            windowHandle = MISC.GetWindowHandle(this);
            MISC.DisableShowWhenAltF4(windowHandle);

            dwViewModel = _IdentifyDisplayWindowViewModel;
            NativeMethods.MoveWindow(windowHandle, dwViewModel.X, dwViewModel.Y, dwViewModel.Width, dwViewModel.Height, true);

            this.DataContext = new
            {
                myWindow = this,
                idwViewModel = dwViewModel
            };
        }

        /// <summary>
        /// Does nothing when the state is unchanged. Highlighting paints both borders and the text
        /// with DisplayHighlightedColor; un-highlighting makes the borders transparent and the text
        /// DisplayNormalColor.
        /// </summary>
        public void UpdateAppearanceColor(bool _isSelected)
        {
            if (isHighlight != _isSelected)
            {
                isHighlight = _isSelected;
                if (_isSelected)
                {
                    var brush = TryFindResource("DisplayHighlightedColor") as Brush;
                    if (brush != null)
                    {
                        OuterBorder.BorderBrush = brush;
                        InnerBorder.BorderBrush = brush;
                        tbID.Foreground = brush;
                    }
                }
                else
                {
                    var brush = TryFindResource("DisplayNormalColor") as Brush;
                    if (brush != null)
                    {
                        OuterBorder.BorderBrush = Brushes.Transparent;
                        InnerBorder.BorderBrush = Brushes.Transparent;
                        tbID.Foreground = brush;
                    }
                }
            }
        }

        public int GetID()
        {
            return dwViewModel.ID;
        }

        public void SetIsAllowClose(bool b)
        {
            isAllowClose = b;
        }

        /// <summary>
        /// Closing is cancelled until SetIsAllowClose(true) has been called.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!isAllowClose)
            {
                e.Cancel = true;
            }
        }
    }
}
