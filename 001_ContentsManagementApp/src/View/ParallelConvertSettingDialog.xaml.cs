/*
 * Dialog that widens its quality combo box to fit the widest item. Each render calls SetControl
 * before drawing. SetControl wraps every item in a temporary ComboBoxItem, measures it with
 * unlimited space, and sets the combo box width to the largest desired width plus 32.
 */
using System.Windows;
using System.Windows.Controls;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// ParallelConvertSettingDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class ParallelConvertSettingDialog : Window
    {
        public ParallelConvertSettingDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 描画処理
        /// </summary>
        /// <param name="_drawingContext"></param>
        protected override void OnRender(System.Windows.Media.DrawingContext _drawingContext)
        {
            // Runs on every render, so the width follows whatever items the combo box holds at
            // that time.
            SetControl();
            base.OnRender(_drawingContext);
        }

        /// <summary>
        /// コントローラー類のサイズを調整する
        /// </summary>
        public void SetControl()
        {
            // 最長幅を測る
            double maxWidth = 0;
            // With no items, maxWidth stays 0 and the width becomes 32.
            for (int i = 0; i < this.parallelConvertSettingDialog_QualityComboBox.Items.Count; i++)
            {
                // A fresh, unattached item reports the content's own size, independent of the
                // combo box's current width.
                var dummyComboBoxItem = new ComboBoxItem();
                dummyComboBoxItem.Content = this.parallelConvertSettingDialog_QualityComboBox.Items[i];
                dummyComboBoxItem.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));   // 予定サイズをセットする
                if(dummyComboBoxItem.DesiredSize.Width > maxWidth)
                {
                    maxWidth = dummyComboBoxItem.DesiredSize.Width;
                }
            }
            this.parallelConvertSettingDialog_QualityComboBox.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // Example: items measuring 60 and 95 give a width of 95 + 32 = 127.
            this.parallelConvertSettingDialog_QualityComboBox.Width = maxWidth + 32;    // X軸スクロールバーが出ないように多めにとっている
        }
    }

}
