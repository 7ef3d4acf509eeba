/*
 * Once loaded, the main window docks to the right edge of the monitor it opened on, full height
 * and 500 units wide, binds to the shared app view model, and opens the debug console if started
 * with -console.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using SelreRia.Utilities;
using SelreRia.ViewModels;

namespace SelreRia
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{

			InitializeComponent();

			this.Loaded += (sender, args) =>
				{
					Logger logger = Logger.Create(this);

					DpiScale dpi = VisualTreeHelper.GetDpi(this);
					System.Windows.Forms.Screen currentScreen = System.Windows.Forms.Screen.FromHandle( new WindowInteropHelper(this).Handle);

					// The working area is in device pixels, and dividing by the DPI scale gives
					// WPF units. For example, 2880 px at scale 1.5 becomes 1920 units.
					Point screenSize = new Point(currentScreen.WorkingArea.Width / dpi.DpiScaleX, currentScreen.WorkingArea.Height / dpi.DpiScaleY);
					this.Top = 0;
                    Width = 500;
					this.Height = screenSize.Y;
					this.Left = (currentScreen.WorkingArea.X / dpi.DpiScaleX) + screenSize.X - this.Width;
					this.DataContext = ServiceContext.Instance.AppViewModel;
					logger.Info("Main Window Loaded");
					// Check for -console command line arg. If it exists, 
					// open the console.
					if (Environment.GetCommandLineArgs().Any(x => x == "-console"))
					{
						ServiceContext.Instance.LaunchDebugConsole();
					}
				};
		}

		private void OnDrag(object sender, MouseButtonEventArgs e)
		{
			this.DragMove();
		}
	}
}
