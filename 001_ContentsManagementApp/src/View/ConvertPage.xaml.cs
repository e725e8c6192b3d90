/*
 * Hosts a page that sizes its quality combo box to fit its widest entry each time the page
 * renders, and accepts files dropped onto a list box. Drag-over refuses the drop when the data is
 * not a file list or when any dropped path is not an existing file. On drop, the paths are passed
 * to the view model taken from DataContext, and the view model's allow-drop flag stays cleared
 * until that call finishes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using ContentsManagementApp.ViewModel;
using System.Windows.Media;
using System.IO;

namespace ContentsManagementApp.View
{
    public partial class ConvertPage : Page
    {
        public ConvertPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The combo box width is recalculated on every render pass, before the base class draws.
        /// </summary>
        protected override void OnRender(DrawingContext _drawingContext)
        {
            SetControl();
            base.OnRender(_drawingContext);
        }
        /// <summary>
        /// Each entry's content is placed in a throwaway ComboBoxItem and measured with unlimited
        /// space. The largest desired width plus 32 becomes the combo box width, so a widest entry
        /// of 80 gives a width of 112.
        /// </summary>
        public void SetControl()
        {
            double width = 0;
            for(int i = 0; i < convertPage_QualityComboBox.Items.Count; i++)
            {
                ComboBoxItem comboBoxItem = new ComboBoxItem();
                comboBoxItem.Content = convertPage_QualityComboBox.Items[i];
                comboBoxItem.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                if (comboBoxItem.DesiredSize.Width > width)
                {
                    width = comboBoxItem.DesiredSize.Width;
                }
            }
            convertPage_QualityComboBox.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            convertPage_QualityComboBox.Width = width + 32;
        }
        #region ファイルドロップ

        /// <summary>
        /// ドラッグオーバー時
        /// </summary>
        private void ListBox_PreviewDragOver(object _sender, DragEventArgs _e)
        {
            // Only the FileDrop format is accepted; any other data gets the None effect.
            if (_e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = _e.Data.GetData(DataFormats.FileDrop) as string[];
                foreach (var file in files)
                {
                    // File.Exists is false for directories, so dropping a folder is also refused;
                    // one failing path is enough.
                    if (!File.Exists(file))
                    {
                        _e.Effects = DragDropEffects.None;
                        _e.Handled = true;
                        break;
                    }
                }
            }
            else
            {
                _e.Effects = DragDropEffects.None;
                _e.Handled = true;
            }
        }

        /// <summary>ドロップ</summary>
        private async void ListBox_Drop(object _sender, DragEventArgs _e)
        {
            // Further drops are disabled while this one is processed.
            VM.ConvertSourceFileList_AllowDrop = false;
            string[] files = _e.Data.GetData(DataFormats.FileDrop) as string[];

            // Awaiting the dispatcher call means the allow-drop flag is restored only after
            // VM.ListBox_Drop has returned.
            await this.Dispatcher.InvokeAsync(() =>
            {
                VM.ListBox_Drop(files);
            });
            VM.ConvertSourceFileList_AllowDrop = true;

        }
        #endregion
        #region バインドプロパティ
        /// <summary>VM</summary>
        private ConvertPageViewModel VM
        {
            // A direct cast, so a DataContext of another type throws; an unset DataContext yields
            // null.
            get { return (ConvertPageViewModel)this.DataContext; }
        }
        #endregion
    }
}
