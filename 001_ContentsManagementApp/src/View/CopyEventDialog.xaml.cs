/*
 * Handles keyboard navigation for the event-copy dialog, which holds a custom date picker and an
 * execute button. Keys pressed with no modifier go to the shared base handler first. If that
 * handler does not consume them, Up or Down moves focus between the picker's year box and the
 * execute button. When the picker raises CalendarClosedEvent, the button takes focus.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace ContentsManagementApp.View
{
	public partial class CopyEventDialog : EventDialogBase
	{
		public CopyEventDialog()
		{
			InitializeComponent();
			// The picker's year box is passed to the shared setup as the element that receives
			// focus first.
			InitCommonEventHandler( copyEventDialog_DatePicker.FirstFocus );

			copyEventDialog_DatePicker.CalendarClosedEvent += ( _o, _e ) =>
			{
				copyEventDialog_ExecuteButton.Focus();
			};
		}

		protected override void CommonPreviewKeyDown( object _sender, KeyEventArgs _e )
		{
			// Any held modifier, such as Ctrl+Up, skips both the base handling and the Up/Down
			// swap.
			if ( Keyboard.Modifiers != ModifierKeys.None )
			{
				return;
			}

			base.CommonPreviewKeyDown( _sender, _e );
			if ( _e.Handled )
			{
				return;
			}

			if ( _e.Key == Key.Up || _e.Key == Key.Down )
			{
				_e.Handled = true;
				copyEventDialog_ExecuteButton.Focus();
			}
		}

        /// <summary>
        /// Follows the same steps as CommonPreviewKeyDown, but the swap runs the other way, from
        /// the button back to the picker's year box.
        /// </summary>
        protected void PreviewKeyDownButton(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers != ModifierKeys.None)
            {
                return;
            }

            base.CommonPreviewKeyDown(sender, e);
            if (e.Handled)
            {
                return;
            }

            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                e.Handled = true;
                copyEventDialog_DatePicker.FirstFocus.Focus();
            }
        }
    }

	// デザイナ用
	public class DesignCopyEventDialogViewModel
	{
		public string SrcDateStr { get; set; }
		public string SelectYear { get; set; }
		public string SelectMonth { get; set; }
		public string SelectDay { get; set; }
		public DateTime DisplayDateStart { get; set; }
		public DateTime DisplayDateEnd { get; set; }
		public DateTime SelectedTargetDate { get; set; }
	}
}
