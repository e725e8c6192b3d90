/*
 * A user control for entering an IPv4 address as four two-way bindable string properties, one per
 * octet. Each property's change callback passes the text through CheckValue, which limits it to a
 * number from 0 to 255. It then raises CustomIpTextChangeEvent, and also raises MoveNextFocusEvent
 * when the text grows from two to three characters. Key handlers on the text boxes turn arrow keys
 * and the period into MoveNextFocusEvent or MovePreviousFocusEvent, and the text-input handler
 * rejects input without a digit. The control never moves focus itself; whoever subscribes to the
 * two focus events decides where focus goes.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// カスタムIPv4アドレス入力ボックス
    /// </summary>
    public partial class CustomIpAddrTextBox : UserControl
    {
        /// <summary>
        /// バインドプロパティ（左）
        /// </summary>
        #region バインドプロパティ
        private static readonly DependencyProperty _ipAddressLeftTextProperty = DependencyProperty.Register(
            nameof(IpAddressLeft), typeof(string), typeof(CustomIpAddrTextBox),
            new FrameworkPropertyMetadata(null
                , FrameworkPropertyMetadataOptions.BindsTwoWayByDefault
                , (o, e) => { (o as CustomIpAddrTextBox)?.OnIpLeftTextChanged((string)e.OldValue, (string)e.NewValue); }));

        /// <summary>
        /// バインドプロパティ（中左）
        /// </summary>
        private static readonly DependencyProperty _ipAddressMiddleLeftTextProperty = DependencyProperty.Register(
            nameof(IpAddressMiddleLeft), typeof(string), typeof(CustomIpAddrTextBox),
            new FrameworkPropertyMetadata(null
                , FrameworkPropertyMetadataOptions.BindsTwoWayByDefault
                , (o, e) => { (o as CustomIpAddrTextBox)?.OnIpMiddleLeftTextChanged((string)e.OldValue, (string)e.NewValue); }));

        /// <summary>
        /// バインドプロパティ（中右）
        /// </summary>
        private static readonly DependencyProperty _ipAddressMiddleRightTextProperty = DependencyProperty.Register(
            nameof(IpAddressMiddleRight), typeof(string), typeof(CustomIpAddrTextBox),
            new FrameworkPropertyMetadata(null
                , FrameworkPropertyMetadataOptions.BindsTwoWayByDefault
                , (o, e) => { (o as CustomIpAddrTextBox)?.OnIpMiddleRightTextChanged((string)e.OldValue, (string)e.NewValue); }));

        /// <summary>
        /// バインドプロパティ（右）
        /// </summary>
        private static readonly DependencyProperty _ipAddressRightTextProperty = DependencyProperty.Register(
            nameof(IpAddressRight), typeof(string), typeof(CustomIpAddrTextBox),
            new FrameworkPropertyMetadata(null
                , FrameworkPropertyMetadataOptions.BindsTwoWayByDefault
                , (o, e) => { (o as CustomIpAddrTextBox)?.OnIpRightTextChanged((string)e.OldValue, (string)e.NewValue); }));

        /// <summary>
        /// IPアドレス（左）の入力値
        /// </summary>
        public string IpAddressLeft
        {
            // Setting this from code goes through SetValue, so OnIpLeftTextChanged runs just as it
            // does for a change coming from the binding.
            get { return (string)GetValue(_ipAddressLeftTextProperty); }
            set { SetValue(_ipAddressLeftTextProperty, value); }
        }

        /// <summary>
        /// IPアドレス（中左）の入力値
        /// </summary>
        public string IpAddressMiddleLeft
        {
            get { return (string)GetValue(_ipAddressMiddleLeftTextProperty); }
            set { SetValue(_ipAddressMiddleLeftTextProperty, value); }
        }

        /// <summary>
        /// IPアドレス（中右）の入力値
        /// </summary>
        public string IpAddressMiddleRight
        {
            get { return (string)GetValue(_ipAddressMiddleRightTextProperty); }
            set { SetValue(_ipAddressMiddleRightTextProperty, value); }
        }

        /// <summary>
        /// IPアドレス（右）の入力値
        /// </summary>
        public string IpAddressRight
        {
            get { return (string)GetValue(_ipAddressRightTextProperty); }
            set { SetValue(_ipAddressRightTextProperty, value); }
        }
        #endregion

        /// <summary>
        /// イベント
        /// </summary>
        #region イベント
        /// <summary>次のフォーカス移動イベント</summary>
        public event EventHandler MoveNextFocusEvent;

        /// <summary>戻る方向のフォーカス移動イベント</summary>
        public event EventHandler MovePreviousFocusEvent;

        /// <summary>入力された文字を変更したイベント</summary>
        public event EventHandler CustomIpTextChangeEvent;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CustomIpAddrTextBox()
        {
            InitializeComponent();
        }

        #region バインドプロパティ変更
        /// <summary>
        /// IPアドレス（左）テキスト変更
        /// </summary>
        /// <param name="_oldValue">古いテキスト</param>
        /// <param name="_newValue">変更されたテキスト</param>
        private void OnIpLeftTextChanged(string _oldValue, string _newValue)
        {
            // The clamped text is written back through the property. When it differs from what was
            // entered, for example "300" becoming "255" or "012" becoming "12", the assignment
            // raises this callback again with the normalized value, so CustomIpTextChangeEvent
            // also fires for that nested change.
            IpAddressLeft = CheckValue(IpAddressLeft, 0, 255);
            // The length test uses the raw old and new values, not the clamped one. Typing a third
            // digit after "25" gives "256", which is stored as "255", and focus still moves on.
            // Leading zeros are dropped, so "0" followed by "01" becomes "1" and does not reach
            // three characters that way.
            if (null != _oldValue
                && _oldValue.Length == 2
                && null != _newValue
                && _newValue.Length == 3)
            {
                MoveNextFocusEvent?.Invoke(this, EventArgs.Empty);
            }

            // Raised on every change, including the null that CheckValue returns for empty or
            // non-numeric text.
            CustomIpTextChangeEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// IPアドレス（中左）テキスト変更
        /// </summary>
        /// <param name="_oldValue">古いテキスト</param>
        /// <param name="_newValue">変更されたテキスト</param>
        private void OnIpMiddleLeftTextChanged(string _oldValue, string _newValue)
        {
            // Same clamping and focus rule as the left octet.
            IpAddressMiddleLeft = CheckValue(IpAddressMiddleLeft, 0, 255);
            if (null != _oldValue
                && _oldValue.Length == 2
                && null != _newValue
                && _newValue.Length == 3)
            {
                MoveNextFocusEvent?.Invoke(this, EventArgs.Empty);
            }

            CustomIpTextChangeEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// IPアドレス（中右）テキスト変更
        /// </summary>
        /// <param name="_oldValue">古いテキスト</param>
        /// <param name="_newValue">変更されたテキスト</param>
        private void OnIpMiddleRightTextChanged(string _oldValue, string _newValue)
        {
            // Same clamping and focus rule as the left octet.
            IpAddressMiddleRight = CheckValue(IpAddressMiddleRight, 0, 255);
            if (null != _oldValue
                && _oldValue.Length == 2
                && null != _newValue
                && _newValue.Length == 3)
            {
                MoveNextFocusEvent?.Invoke(this, EventArgs.Empty);
            }
            CustomIpTextChangeEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// IPアドレス（右）テキスト変更
        /// </summary>
        /// <param name="_oldValue">古いテキスト</param>
        /// <param name="_newValue">変更されたテキスト</param>
        private void OnIpRightTextChanged(string _oldValue, string _newValue)
        {
            // Same clamping and focus rule as the left octet.
            IpAddressRight = CheckValue(IpAddressRight, 0, 255);
            // 右端の文字を入力したら、次のフォーカスを移動する。
            if (null != _oldValue
                && _oldValue.Length == 2
                && null != _newValue
                && _newValue.Length == 3)
            {
                // The last octet also raises MoveNextFocusEvent on its third digit, so a
                // subscriber can move focus out of the whole control.
                MoveNextFocusEvent?.Invoke(this, EventArgs.Empty);
            }
            CustomIpTextChangeEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns null for null, empty or unparsable text. Otherwise it returns the parsed number
        /// clamped to minValue..maxValue and formatted again, which drops leading zeros: "300"
        /// gives "255", "-4" gives "0", "007" gives "7", and "1a" gives null.
        /// </summary>
        private static string CheckValue(string value, int minValue, int maxValue)
        {
            if (String.IsNullOrEmpty(value))
            {
                return null;
            }
            int intValue = 0;
            if (!int.TryParse(value, out intValue))
            {
                return null;
            }

            if(maxValue < intValue)
            {
                return maxValue.ToString();
            }
            else if(minValue > intValue)
            {
                return minValue.ToString();
            }
            else
            {
                return intValue.ToString();
            }
        }
        #endregion

        #region TextBoxイベント
        /// <summary>
        /// キー入力
        /// </summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">キーイベントの引数</param>
        private void OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only a TextBox sender is handled; for any other sender the key keeps its default
            // handling.
            if (!(sender is System.Windows.Controls.TextBox ipBox))
            {
                return;
            }

            switch (e.Key)
            {
                // Down and Up always raise a focus event and are marked handled, whatever the
                // caret position.
                case System.Windows.Input.Key.Down:
                    // 下キー
                    MoveNextFocusEvent?.Invoke(this, EventArgs.Empty);
                    e.Handled = true;
                    break;
                case System.Windows.Input.Key.Up:
                    // 上キー
                    MovePreviousFocusEvent?.Invoke(this, EventArgs.Empty);
                    e.Handled = true;
                    break;
                // When the caret is not at the edge, Left and Right stay unhandled, so the TextBox
                // moves the caret as usual.
                case System.Windows.Input.Key.Left:
                    // 左キーを押下したとき、カーソルが一番左にあれば、前の入力ボックスにフォーカスを移動する。
                    if (ipBox.SelectionStart == 0)
                    {
                        MovePreviousFocusEvent?.Invoke(this, EventArgs.Empty);
                        e.Handled = true;
                    }
                    break;
                case System.Windows.Input.Key.Right:
                    // 右キーを押下したとき、カーソルが一番右にあれば、次の入力ボックスにフォーカスを移動する。
                    if (ipBox.SelectionStart == ipBox.Text.Length)
                    {
                        MoveNextFocusEvent?.Invoke(this, EventArgs.Empty);
                        e.Handled = true;
                    }
                    break;
                // The keypad decimal key and the main period key are both swallowed in every case,
                // so no dot is ever typed. Focus moves only when the box has text and the caret is
                // past its start; a period in an empty box or at its start does nothing.
                case System.Windows.Input.Key.Decimal:
                case System.Windows.Input.Key.OemPeriod:
                    // .
                    // カーソルが一番左以外であれば、次の入力ボックスにフォーカスを移動する
                    if (      0 != ipBox.Text.Length
                        && 0 != ipBox.SelectionStart)
                    {
                        MoveNextFocusEvent?.Invoke(this, EventArgs.Empty);
                    }
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// テキスト入力
        /// </summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">テキスト入力イベントの引数</param>
        private void OnPreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Input is accepted only when it contains an ASCII digit; setting Handled stops the
            // TextBox from inserting letters, a period or other characters. The Regex is created
            // anew on each call.
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("[0-9]");
            e.Handled = !r.IsMatch(e.Text);
        }
        #endregion
    }
}
