/*
 * Code-behind for the project-copy dialog. It selects a text box's whole content when the box
 * gains focus. On each render pass it sets the project-name and save-folder labels to the same
 * width.
 */
using System.Windows;
using System.Windows.Media;

namespace ContentsManagementApp.View
{
	public partial class CopyProjectDialog : Window
	{
		//------------------------------------------------------
		// method
        //------------------------------------------------------
		public CopyProjectDialog()
		{
			InitializeComponent();
		}

        private void TextBox_GotFocus( object _sender, RoutedEventArgs _e )
        {
            ( ( System.Windows.Controls.TextBox )_sender ).SelectAll();
        }

		protected override void OnRender( DrawingContext _drawingContext )
		{
			// SetControl runs before the base rendering, so the width change applies on this
			// render pass.
			SetControl();

			base.OnRender( _drawingContext );
		}

		public void SetControl()
		{
			// The narrower label takes the wider one's ActualWidth, so widths of 80 and 120 both
			// become 120.
			if ( copyProjectDialog_ProjectNameLabel.ActualWidth > copyProjectDialog_SaveFolderLabel.ActualWidth )
			{
				copyProjectDialog_SaveFolderLabel.Width = copyProjectDialog_ProjectNameLabel.ActualWidth;
			}
			else
			{
				copyProjectDialog_ProjectNameLabel.Width = copyProjectDialog_SaveFolderLabel.ActualWidth;
			}
		}
	}
}
