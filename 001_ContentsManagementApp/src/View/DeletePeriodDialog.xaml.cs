/*
 * Code-behind for a date-range dialog that chains focus through its controls. Cancel gets the
 * initial focus, closing the start-date calendar moves focus to the end-date picker, and closing
 * the end-date calendar moves it to Execute. Up and Down add shortcuts on top of the base dialog's
 * arrow and Enter navigation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// DeletePeriodDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class DeletePeriodDialog : EventDialogBase
    {
        //-------------------------------------------------------------------
        public DeletePeriodDialog()
        //-------------------------------------------------------------------
        {
            InitializeComponent();

            // Cancel gets the first focus, so pressing Enter right after the dialog opens clicks
            // Cancel rather than Execute.
            InitCommonEventHandler(deletePeriodDialog_CancelButton);

            deletePeriodDialog_DeleteStartDatePicker.CalendarClosedEvent += (_o, _e) =>
                {
                    // The end picker's FirstFocus element gets the focus, rather than the picker
                    // as a whole.
                    deletePeriodDialog_DeleteEndDatePicker.FirstFocus.Focus();
                };
            deletePeriodDialog_DeleteEndDatePicker.CalendarClosedEvent += (_o, _e) =>
                {
                    deletePeriodDialog_ExecuteButton.Focus();
                };
        }
        //-------------------------------------------------------------------
        protected override void CommonPreviewKeyDown(object sender, KeyEventArgs e)
        // [概要]
        //   入力キー
        // [引数]
        //   sender .. 送信元
        //   e      .. イベント引数
        // [戻り値]
        //   なし
        //-------------------------------------------------------------------
        {
            if (Keyboard.Modifiers != ModifierKeys.None)
            {
                return;
            }
            // The base mapping runs first; only keys it left unhandled reach the Up/Down check
            // below.
            base.CommonPreviewKeyDown(sender, e);
            if (e.Handled)
            {
                return;
            }

            // Up or Down jumps straight to Execute.
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                deletePeriodDialog_ExecuteButton.Focus();
                e.Handled = true;
            }
        }
        //---------------------------------------------------------------------
        protected void PreviewKeyDownButton(object sender, KeyEventArgs e)
        //---------------------------------------------------------------------
        {
            if (Keyboard.Modifiers != ModifierKeys.None)
            {
                return;
            }
            // Calls the base class handler directly, skipping this class's override, so Up and
            // Down here are not redirected to Execute.
            base.CommonPreviewKeyDown(sender, e);
            if (e.Handled)
            {
                return;
            }

            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                // Up or Down from here goes back to the start-date picker, so together the two
                // handlers let Up and Down alternate between the pickers and Execute.
                deletePeriodDialog_DeleteStartDatePicker.FirstFocus.Focus();
                e.Handled = true;
            }
        }

    }
}
