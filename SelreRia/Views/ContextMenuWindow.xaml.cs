/*
 * Places a menu window at a click point given in device pixels, converted by the window's DPI
 * scale, and closes the window as soon as it loses focus.
 */
using System.Windows;
using System.Windows.Media;
using SelreRia.Utilities;
using SelreRia.ViewModels;

namespace SelreRia.Views
{
	/// <summary>
	/// Interaction logic for ContextMenuWindow.xaml
	/// </summary>
	public partial class ContextMenuWindow : Window
	{
		public ContextMenuWindow(int x, int y)
		{
			DataContext = new ContextMenuVm();

			InitializeComponent();

			Deactivated += (sender2, args2) =>
			{
				this.Close();
			};
			
			Loaded += (sender, args) =>
			{
				DpiScale dpi = VisualTreeHelper.GetDpi(this);
				Point clickLocation = new Point(x / dpi.DpiScaleX, y / dpi.DpiScaleY);
				
				// When the primary working area starts at the top, the menu opens above the click.
				// If that would cross the top edge, it opens below the click instead.
				if (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top == 0)
				{
					this.Top = clickLocation.Y - this.Height;
					if (this.Top < 0)
					{
						this.Top = clickLocation.Y;
					}
				}
				else
				{
					this.Top = clickLocation.Y;
				}

				double screenSize = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width / dpi.DpiScaleX;
				// This keeps the right edge on screen. For example, at screen width 1920, menu
				// width 300 and a click at 1800, Left becomes 1620.
				if ((clickLocation.X + this.Width) < screenSize)
				{
					this.Left = clickLocation.X;
				}
				else
				{
					this.Left = screenSize - this.Width;
				}

				this.Activate();
				Logger.Create(this).Info("Context Menu Activated");
			};
		}
	}
}
