// Stand-in for the maker's RSG framework (RSG.Editor.Controls): the window base class with a
// status bar at its foot.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;

namespace RSG.Editor.Controls
{
    /// <summary>
    /// A window whose content sits above a status bar showing StatusText while ShowStatusBar and
    /// ShowStatusText are on.
    /// </summary>
    public class RsBasicMainWindow : Window
    {
        #region Fields
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        private const String TemplateXaml =
            "<ControlTemplate TargetType='Window' xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>" +
            "<ControlTemplate.Resources><BooleanToVisibilityConverter x:Key='Visible'/></ControlTemplate.Resources>" +
            "<Border Background='{TemplateBinding Background}'><DockPanel>" +
            "<StatusBar DockPanel.Dock='Bottom' Visibility='{Binding ShowStatusBar, RelativeSource={RelativeSource TemplatedParent}, Converter={StaticResource Visible}}'>" +
            "<StatusBarItem Content='{Binding StatusText, RelativeSource={RelativeSource TemplatedParent}}' Visibility='{Binding ShowStatusText, RelativeSource={RelativeSource TemplatedParent}, Converter={StaticResource Visible}}'/>" +
            "</StatusBar>" +
            "<AdornerDecorator><ContentPresenter/></AdornerDecorator>" +
            "</DockPanel></Border></ControlTemplate>";

        public static readonly DependencyProperty StatusTextProperty =
            DependencyProperty.Register("StatusText", typeof(String), typeof(RsBasicMainWindow));

        public static readonly DependencyProperty ShowStatusBarProperty =
            DependencyProperty.Register("ShowStatusBar", typeof(bool), typeof(RsBasicMainWindow));

        public static readonly DependencyProperty ShowStatusTextProperty =
            DependencyProperty.Register("ShowStatusText", typeof(bool), typeof(RsBasicMainWindow));
        #endregion // Fields

        public RsBasicMainWindow()
        {
            Template = (ControlTemplate)XamlReader.Parse(TemplateXaml);
            CanCloseWindowWithButton = true;
        }

        #region Properties
        public String StatusText
        {
            get { return (String)GetValue(StatusTextProperty); }
            set { SetValue(StatusTextProperty, value); }
        }

        public bool ShowStatusBar
        {
            get { return (bool)GetValue(ShowStatusBarProperty); }
            set { SetValue(ShowStatusBarProperty, value); }
        }

        public bool ShowStatusText
        {
            get { return (bool)GetValue(ShowStatusTextProperty); }
            set { SetValue(ShowStatusTextProperty, value); }
        }

        /// <summary>
        /// This window has no main menu; the flag is kept for callers.
        /// </summary>
        public bool ShowMainMenu { get; set; }

        /// <summary>
        /// This window has no tool bar tray; the flag is kept for callers.
        /// </summary>
        public bool ShowToolBarTray { get; set; }

        /// <summary>
        /// When false the title bar offers no close button; the window closes only from code.
        /// </summary>
        public bool CanCloseWindowWithButton { get; set; }
        #endregion // Properties

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            if (!CanCloseWindowWithButton)
            {
                IntPtr handle = new WindowInteropHelper(this).Handle;
                SetWindowLong(handle, GWL_STYLE, GetWindowLong(handle, GWL_STYLE) & ~WS_SYSMENU);
            }
        }

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    }
}
