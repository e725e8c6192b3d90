/*
 * Attached properties that change how a TextBox takes input. Setting IsNumeric, MaxByte or
 * IsProjectorPermissionChar hooks preview key, text-input and paste handlers that refuse or trim
 * text before the box applies it, and LostFocusZeroPadding hooks a focus-loss handler that
 * left-pads numbers with zeros. Each change callback first detaches its own handlers and then
 * reattaches them only when the new value turns the feature on, so toggling a property never
 * stacks handlers. MinNumeric and MaxNumeric have no callback; CheckNewTextIsNumeric reads them on
 * every input, so a changed bound takes effect with the next keystroke or paste.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace ContentsManagementApp.View
{
    /// <summary>
    /// Holds no instance state; everything it needs is stored in each TextBox's attached property
    /// values.
    /// </summary>
    public class TextBoxBehaviors
    {
        // 入力可能な最小値を表す依存プロパティ
        public static readonly DependencyProperty MinNumericProperty =
            DependencyProperty.RegisterAttached(
                name: "MinNumeric",
                propertyType: typeof(int?),
                ownerType: typeof(TextBoxBehaviors),
                defaultMetadata: new PropertyMetadata());

        // 入力可能な最大値を表す依存プロパティ
        public static readonly DependencyProperty MaxNumericProperty =
            DependencyProperty.RegisterAttached(
                name: "MaxNumeric",
                propertyType: typeof(int?),
                ownerType: typeof(TextBoxBehaviors),
                defaultMetadata: new PropertyMetadata());

        // 数値のみ入力可能かどうかを示す依存プロパティ
        public static readonly DependencyProperty IsNumericProperty =
            DependencyProperty.RegisterAttached(
                name: "IsNumeric",
                propertyType: typeof(bool),
                ownerType: typeof(TextBoxBehaviors),
                defaultMetadata: new PropertyMetadata(defaultValue: false, propertyChangedCallback: IsNumericChanged));

        // 入力可能な最小値を取得するメソッド
        public static int? GetMinNumeric(DependencyObject _obj)
        {
            // The metadata gives no default, so this is null until set, and a null bound is
            // skipped by CheckNewTextIsNumeric.
            return (int?)_obj.GetValue(MinNumericProperty);
        }

        // 入力可能な最小値を設定するメソッド
        public static void SetMinNumeric(DependencyObject _obj, int? _value)
        {
            _obj.SetValue(MinNumericProperty, _value);
        }

        // 入力可能な最大値を取得するメソッド
        public static int? GetMaxNumeric(DependencyObject _obj)
        {
            return (int?)_obj.GetValue(MaxNumericProperty);
        }

        // 入力可能な最大値を設定するメソッド
        public static void SetMaxNumeric(DependencyObject _obj, int? _value)
        {
            _obj.SetValue(MaxNumericProperty, _value);
        }

        // 数値のみ入力可能かどうかを取得するメソッド
        public static bool GetIsNumeric(DependencyObject _obj)
        {
            return (bool)_obj.GetValue(IsNumericProperty);
        }

        // 数値のみ入力可能かどうかを設定するメソッド
        public static void SetIsNumeric(DependencyObject _obj, bool _value)
        {
            _obj.SetValue(IsNumericProperty, _value);
        }
        /// <summary>
        /// 数値チェック対象のテキストボックスの数値以外が入力された場合、入力を取り消す。
        /// <para>数値以外が入力された場合、入力を取り消し</para>
        /// </summary>
        /// <param name="_sender">テキストボックス</param>
        /// <param name="_e">
        /// DependencyPropertyChangedEventArgs type DependencyPropertyChangedEventArgs
        /// <para>イベントパラメータ</para>
        /// </param>
        private static void IsNumericChanged(DependencyObject _sender, DependencyPropertyChangedEventArgs _e)
        {
            var textBox = _sender as TextBox;

            if (textBox == null)
            {
                return;
            }

            // 古いイベントをクリアしてから予期しないイベントが発生しないようにする
            DataObject.RemovePastingHandler(textBox, IsNumericPastingHandler);
            // Removing a handler that was never added does nothing, so this is harmless on the
            // first assignment.
            textBox.PreviewKeyDown -= OnPreviewKeyDownIsNumeric;
            textBox.PreviewTextInput -= OnPreviewTextInputIsNumeric;

            // 最新の挙動を適用する
            if ((bool)_e.NewValue)
            {
                // Paste, key and text input are all covered, since a paste raises no
                // PreviewTextInput and a key press alone cannot reject typed text.
                DataObject.AddPastingHandler(textBox, IsNumericPastingHandler);
                textBox.PreviewKeyDown += OnPreviewKeyDownIsNumeric;
                textBox.PreviewTextInput += OnPreviewTextInputIsNumeric;

                // 入力中の変換も Backspace で中断されないように Suspend する
                //（e.Handled = true が優先されて入力が捨てられるが、されない場合は入力途中の文字を Backspace を押して欲しいときに面倒くさいことになる）
                InputMethod.SetIsInputMethodSuspended(textBox, true);
            }
        }

        /// <summary>
        /// テキストボックス押下処理
        /// <para>Key.Spaceを押下した場合は、入力文字を取消する</para>
        /// </summary>
        /// <param name="_sender">テキストボックス　TextBox type TextBox</param>
        /// <param name="_e">イベントパラメータ　KeyEventArgs type KeyEventArgs</param>
        private static void OnPreviewKeyDownIsNumeric(object _sender, KeyEventArgs _e)
        {
            if (!(_sender is System.Windows.Controls.TextBox))
            {
                return;
            }

            // Space だけ特別扱い（KeyDown はハードウェア Space キーだけを対象とし、ソフトウェア入力は対象にしない）
            if (_e.Key == Key.Space)
            {
                // Marking the key handled stops it before the TextBox turns it into text.
                _e.Handled = true;
            }
        }

        /// <summary>
        /// クリップボード貼り付け時のイベント
        /// <para>数値以外は入力できないようにキャンセルする</para>
        /// </summary>
        /// <param name="_sender">テキストボックス　object type object</param>
        /// <param name="_e">クリップボード貼り付けイベントパラメータ　DataObjectPastingEventArgs type DataObjectPastingEventHandler </param>
        private static void IsNumericPastingHandler(object _sender, DataObjectPastingEventArgs _e)
        {
            var textBox = _sender as TextBox;

            if (textBox == null)
            {
                return;
            }

            // クリップボードから取り出した文字列を TextBox に入力した時と同じように検査し、適用可能でなければ貼り付けを無効にする
            var inputText = _e.DataObject.GetData(typeof(string)) as string;

            if (!CheckNewTextIsNumeric(textBox, inputText))
            {
                // The whole paste is refused rather than filtered, e.g. pasting "12a" inserts
                // nothing at all.
                _e.CancelCommand();
                _e.Handled = true;
            }
        }

        /// <summary>
        /// テキスト入力時のイベント
        /// <para>数値以外は入力できないようにキャンセルする</para>
        /// </summary>
        /// <param name="_sender">テキストボックス　object type object</param>
        /// <param name="_e">
        /// テキスト入力イベントパラメータ　TextCompositionEventArgs type TextCompositionEventHandler
        /// <para>イベントパラメータ</para>
        /// </param>
        private static void OnPreviewTextInputIsNumeric(object _sender, TextCompositionEventArgs _e)
        {
            var textBox = _sender as TextBox;

            if (textBox == null)
            {
                return;
            }

            if (!CheckNewTextIsNumeric(textBox, _e.Text))
            {
                // Handled keeps the TextBox from inserting the text, e.g. typing "a" leaves the
                // box unchanged.
                _e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// 入力した文字が数値かチェックする。
        /// <para>数値であればTrue、数値以外ならFalseを返却する。</para>
        /// </summary>
        /// <param name="_textBox">テキストボックス　TextBox type TextBox</param>
        /// <param name="_inputText">入力文字　string type string</param>
        /// <returns>true:入力データが数値の場合/false:入力データが数値出ない場合　type bool</returns>
        private static bool CheckNewTextIsNumeric(TextBox _textBox, string _inputText)
        {
            // 数値かどうかをチェックする
            if (!Regex.IsMatch(_inputText, @"^[0-9]+$"))
            {
                // At least one ASCII digit and nothing else is required, so "-5", "+5", " 5" and
                // full-width digits are refused, and a negative number can never be entered.
                return false;
            }

            // IME の未確定文字列などを考慮しつつ、Pasted された時点でテキストボックスの文字列がどうなるかを考える

            string newText = _textBox.Text;

            // Selection start and length are used to build the text as it would be after the edit.
            int selectionStart = _textBox.SelectionStart;
            int selectionLength = _textBox.SelectionLength;

            // For example, with text "1234", selection start 1 and length 2, input "9" gives "14"
            // after removal and "194" after insertion.
            if (0 < selectionLength)
            {
                // 文字列が選択されていたら、選択箇所は削除される
                newText = newText.Remove(selectionStart, selectionLength);
            }

            // カーソル位置に新たな文字列を挿入する
            string textToVerify = newText.Insert(selectionStart, _inputText);

            // 数値として解釈するのでオーバーフローを考慮する（勿論、ここで int にできるならオーバーフローしない）
            int value = 0;
            // A result above int.MaxValue fails to parse, so with text "214748364" typing "8" is
            // refused.
            if (!int.TryParse(textToVerify, out value))
            {
                return false;
            }

            // MaxNumericProperty（依存関係プロパティ）から、入力可能なデータの最大値を取得する。
            var maxNumeric = GetMaxNumeric(_textBox);

            // 入力したデータが最大値を超えているかチェックする。
            if (maxNumeric.HasValue && maxNumeric.Value < value)
            {
                // For example, with MaxNumeric 255 and text "25", typing "6" gives 256 and is
                // refused, while "5" gives 255 and is accepted.
                return false;
            }

            // MinNumericProperty（依存関係プロパティ）から、入力可能なデータの最小値を取得する。
            var minNumeric = GetMinNumeric(_textBox);

            // 入力したデータが最小値を下回っているかチェックする。
            if (minNumeric.HasValue && minNumeric.Value > value && minNumeric.Value.ToString().Length <= textToVerify.Length)
            {
                // A text shorter than the minimum is still being typed, so with MinNumeric 10 the
                // first digit "1" passes and "05" is refused.
                return false;
            }

            // Backspace and Delete never pass through this check, so deleting digits can still
            // leave a value below MinNumeric.
            return true;
        }

        // 選択解除時にゼロ埋め桁数番目を表す依存プロパティ
        public static readonly DependencyProperty LostFocusZeroPaddingProperty =
            DependencyProperty.RegisterAttached("LostFocusZeroPadding", typeof(int), typeof(TextBoxBehaviors),
                new PropertyMetadata(0, new PropertyChangedCallback(LostFocusZeroPaddingChanged)));

        // 選択解除時にゼロ埋め桁数番目を取得するメソッド
        public static int GetLostFocusZeroPadding(DependencyObject _obj)
        {
            return (int)_obj.GetValue(LostFocusZeroPaddingProperty);
        }

        // 選択解除時にゼロ埋め桁数番目を設定するメソッド
        public static void SetLostFocusZeroPadding(DependencyObject _obj, int _value)
        {
            _obj.SetValue(LostFocusZeroPaddingProperty, _value);
        }

        // LostFocus時にゼロ埋め桁数番目がプロパティの値変化した時の処理
        private static void LostFocusZeroPaddingChanged(DependencyObject _sender, DependencyPropertyChangedEventArgs _e)
        {
            var textBox = _sender as TextBox;

            if (textBox == null)
            {
                return;
            }

            // A padding width of 0, the default, or a negative width leaves no handler attached.
            textBox.LostFocus -= OnLostFocusZeroPadding;

            var zeroPadding = (int)_e.NewValue;
            if (0 < zeroPadding)
            {
                textBox.LostFocus += OnLostFocusZeroPadding;
            }
        }

        // 選択解除時にテキストをゼロ埋めする処理
        private static void OnLostFocusZeroPadding(object _sender, RoutedEventArgs _e)
        {
            var textBox = _sender as TextBox;

            if (textBox == null)
            {
                return;
            }

            // 数値以外だったら何もしない
            int value = 0;
            // Empty or non-numeric text is left untouched.
            if (!int.TryParse(textBox.Text, out value))
            {
                return;
            }

            // PadLeft sets the total width and never shortens, so with width 3, "7" becomes "007"
            // and "1234" stays as it is.
            string paddedText = textBox.Text.PadLeft(GetLostFocusZeroPadding(textBox), '0');

            // ゼロ埋めした結果、テキストに変更があったら再代入して変更通知させる
            if (textBox.Text != paddedText)
            {
                textBox.Text = "";  // Text 属性への入力はあんまりフィードバックが無いっぽいのでクリアしてやる
                textBox.Text = paddedText;
            }
        }

        // バイト数を表す依存プロパティ
        public static readonly DependencyProperty MaxByteProperty =
            DependencyProperty.RegisterAttached("MaxByte", typeof(int), typeof(TextBoxBehaviors),
                new PropertyMetadata(0, new PropertyChangedCallback(MaxByteChanged)));

        // バイト数を取得するメソッド
        public static int GetMaxByte(DependencyObject _obj)
        {
            return (int)_obj.GetValue(MaxByteProperty);
        }

        // バイト数を設定するメソッド
        public static void SetMaxByte(DependencyObject _obj, int _value)
        {
            _obj.SetValue(MaxByteProperty, _value);
        }

        // バイト数がプロパティの値が変更されたいたときの処理
        private static void MaxByteChanged(DependencyObject _sender, DependencyPropertyChangedEventArgs _e)
        {
            var textBox = _sender as TextBox;

            if (textBox == null)
            {
                return;
            }

            // The same detach-then-attach order as IsNumeric; MaxByte 0, the default, or a
            // negative value turns the limit off.
            DataObject.RemovePastingHandler(textBox, MaxBytePastingHandler);
            textBox.PreviewTextInput -= OnPreviewTextInputMaxByte;

            var maxByte = (int)_e.NewValue;
            if (0 < maxByte)
            {
                DataObject.AddPastingHandler(textBox, MaxBytePastingHandler);
                textBox.PreviewTextInput += OnPreviewTextInputMaxByte;
            }
        }

        /// <summary>
        /// クリップボード貼り付け時のイベント
        /// <para>バイト数を超えて入力できないようにキャンセルする</para>
        /// </summary>
        /// <param name="_sender">テキストボックス　object type object</param>
        /// <param name="_e">クリップボード貼り付けイベントパラメータ　DataObjectPastingEventArgs type DataObjectPastingEventHandler </param>
        private static void MaxBytePastingHandler(object _sender, DataObjectPastingEventArgs _e)
        {
            var textBox = _sender as TextBox;

            if (textBox == null)
            {
                return;
            }

            var inputText = _e.DataObject.GetData(typeof(string)) as string;
            PasteTextMaxByte(textBox, inputText);

            // The paste is always cancelled because PasteTextMaxByte has already written the
            // trimmed text into the box; letting the paste continue would insert it a second time.
            _e.CancelCommand();
            _e.Handled = true;
        }

        /// <summary>
        /// テキスト入力時のイベント
        /// <para>バイト数を超えて入力できないように入力文字を切り詰める</para>
        /// </summary>
        /// <param name="_sender">テキストボックス　object type object</param>
        /// <param name="_e">テキスト入力イベントパラメータ　TextCompositionEventArgs type TextCompositionEventHandler</param>
        private static void OnPreviewTextInputMaxByte(object _sender, TextCompositionEventArgs _e)
        {
            var textBox = _sender as TextBox;

            if (textBox == null)
            {
                return;
            }

            PasteTextMaxByte(textBox, _e.Text);
            // Always handled for the same reason: the text was inserted by PasteTextMaxByte, and
            // the TextBox must not add it again.
            _e.Handled = true;
        }

        /// <summary>
        /// 最大バイト数を超えない範囲で入力文字をテキストボックスに挿入する
        /// </summary>
        /// <param name="_textBox">テキストボックス　TextBox type TextBox</param>
        /// <param name="_inputText">入力文字　string type string</param>
        /// <returns>常にfalse type bool</returns>
        private static bool PasteTextMaxByte(TextBox _textBox, string _inputText)
        {
            // UTF-8 counts one byte for each ASCII character and three for each Japanese kana or
            // kanji, so the limit is in bytes, not characters.
            var encode = System.Text.Encoding.GetEncoding("UTF-8");
            string newText = _textBox.Text; 
            int selectionStart = _textBox.SelectionStart;
            int selectionLength = _textBox.SelectionLength;

            if (0 < selectionLength)
            {
                // 文字列が選択されていたら、選択箇所は削除される
                newText = newText.Remove(selectionStart, selectionLength);
            }

            // This is the number of bytes still free once the selection is removed; it is clamped
            // at 0 when the text already exceeds the limit. For example, MaxByte 10 with text
            // "abcdef" and no selection leaves 4.
            int keepByte = Math.Max(0, GetMaxByte(_textBox) - encode.GetByteCount(newText));

            // _TextBoxに改行コードが入っている場合は取り除いて比較する
            _inputText = _inputText.Replace("\r", string.Empty);
            // CR and LF are dropped before counting, so a pasted multi-line text is inserted as
            // one line.
            _inputText = _inputText.Replace("\n", string.Empty);

            // 入力するテキストのバイト数を取得する
            byte[] inputBytes = encode.GetBytes(_inputText);

            // 入力できるバイト数を超えた場合
            if (keepByte < inputBytes.Length)
            {
                //0～バイト数のvalueに代入する
                _inputText = _inputText.Substring(0, encode.GetString(inputBytes, 0, keepByte).Length);
                // Cutting the bytes can split a multi-byte character, and its decoded remnant
                // still counts as a character. For example, with 4 bytes free and input "あい" (6
                // bytes), the first 4 bytes decode to "あ" plus one replacement character, giving
                // length 2, so the Substring keeps "あい"; the loop then trims it to "あ" (3 bytes).
                while (encode.GetByteCount(_inputText) > keepByte)
                {
                    // 超えた日本語分の長さを削る
                    _inputText = _inputText.Substring(0, _inputText.Length - 1);
                }
            }

            string textToVerify = newText.Insert(selectionStart, _inputText);

            // The whole Text is replaced, because the handlers that call this always cancel or
            // handle the original input.
            _textBox.Text = textToVerify;
            // The caret goes just after the inserted text and the selection is cleared; for
            // example, with start 2 and inserted "ab", the caret lands at 4.
            _textBox.SelectionStart = selectionStart + _inputText.Length;

            // Both callers ignore the result.
            return false;
        }

        // プロジェクターのパーミッションに合わせた文字列であることを表す依存プロパティ
        public static readonly DependencyProperty IsProjectorPermissionCharProperty =
            DependencyProperty.RegisterAttached(
                name: "IsProjectorPermissionChar",
                propertyType: typeof(bool),
                ownerType: typeof(TextBoxBehaviors),
                defaultMetadata: new PropertyMetadata(
                    defaultValue: false, propertyChangedCallback: IsProjectorPermissionCharChanged));

        // プロジェクターのパーミッションに合わせた文字列であるかどうかを取得するメソッド
        public static bool GetIsProjectorPermissionChar(DependencyObject _obj)
        {
            return (bool)_obj.GetValue(IsProjectorPermissionCharProperty);
        }

        // プロジェクターのパーミッションに合わせた文字列であるかどうかを設定するメソッド
        public static void SetIsProjectorPermissionChar(DependencyObject _obj, bool _value)
        {
            _obj.SetValue(IsProjectorPermissionCharProperty, _value);
        }

        /// <summary>
        /// テキストボックスのIsProjectorPermissionCharプロパティの値が変更されたときの処理。
        /// 変更後のIsProjectorPermissionCharがtrueなら、
        /// 入力データにプロジェクターで使用できない文字が含まれる場合、入力を取り消す。
        /// </summary>
        /// <param name="_sender">テキストボックス</param>
        /// <param name="_e">イベントパラメータ</param>
        private static void IsProjectorPermissionCharChanged(DependencyObject _sender, DependencyPropertyChangedEventArgs _e)
        {
            var textBox = _sender as TextBox;

            if (textBox == null)
            {
                return;
            }

            // 今まであった挙動を除外する（重複しないようにする）
            DataObject.RemovePastingHandler(textBox, IsProjectorPermissionCharPastingHandler);
            // As with the other features, the handlers are detached first so that setting true
            // twice attaches them only once.
            textBox.PreviewKeyDown -= OnKeyDownProjectorPermissionChar;
            textBox.PreviewTextInput -= OnPreviewTextInputIsProjectorPermissionChar;

            // 最新の挙動を適用する
            if ((bool)_e.NewValue)
            {
                DataObject.AddPastingHandler(textBox, IsProjectorPermissionCharPastingHandler);
                textBox.PreviewKeyDown += OnKeyDownProjectorPermissionChar;
                textBox.PreviewTextInput += OnPreviewTextInputIsProjectorPermissionChar;

                // 入力中の変換を Backspace で中断されないように Suspend する。
                // e.Handled = true が優先されて入力が捨てられるが、されない場合は入力途中の文字を Backspace を押して
                // 欲しいときに面倒くさいことになる。
                InputMethod.SetIsInputMethodSuspended(textBox, true);
            }
        }

        /// <summary>
        /// 文字入力時のキーダウンイベント処理。
        /// 入力したキーのキータイプが<see cref="Key.Space"/>の場合、文字入力を無効化する。
        /// </summary>
        /// <param name="_sender">テキストボックス</param>
        /// <param name="_e">イベントパラメータ</param>
        private static void OnKeyDownProjectorPermissionChar(object _sender, KeyEventArgs _e)
        {
            // 入力したキーが使用できないキーだった場合、入力キーを無効化する。
            if (!(_sender is TextBox))
            {
                return;
            }

            // Space is refused at the key stage as well, before any text input is raised for it.
            if (_e.Key == Key.Space)
            {
                _e.Handled = true;
            }
        }

        /// <summary>
        /// クリップボードからの入力時のイベント処理。
        /// 入力した文字列に使用できない文字が含まれていた場合、入力を無効化する。
        /// </summary>
        /// <param name="_sender">テキストボックス</param>
        /// <param name="_e">イベントパラメータ</param>
        private static void IsProjectorPermissionCharPastingHandler(object _sender, DataObjectPastingEventArgs _e)
        {
            var textBox = _sender as TextBox;

            if (textBox == null)
            {
                return;
            }

            var inputText = _e.DataObject.GetData(typeof(string)) as string;
            // Any single refused character cancels the whole paste, e.g. "ab/c" pastes nothing.
            if (!CheckInputTextIsProjectorPermissionChar(textBox, inputText))
            {
                _e.CancelCommand();
                _e.Handled = true;
            }
        }

        /// <summary>
        /// 文字入力時のイベント処理。
        /// 入力した文字列に使用できない文字が含まれていた場合、入力を無効化する。
        /// </summary>
        /// <param name="_sender">テキストボックス</param>
        /// <param name="_e">イベントパラメータ</param>
        private static void OnPreviewTextInputIsProjectorPermissionChar(object _sender, TextCompositionEventArgs _e)
        {
            var textBox = _sender as TextBox;

            if (textBox == null)
            {
                return;
            }

            if (!CheckInputTextIsProjectorPermissionChar(textBox, _e.Text))
            {
                _e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// 入力した文字列に、プロジェクターのパーミッションで保存可能な文字以外がないかをチェックする
        /// <para>使用可能な文字以外が入力された場合はfalseを返す</para>
        /// </summary>
        /// <param name="_textBox">テキストボックス　TextBox type TextBox</param>
        /// <param name="_inputText">入力文字　string type string</param>
        /// <returns>保存可能な文字：true、それ以外の文字：false　type bool</returns>
        private static bool CheckInputTextIsProjectorPermissionChar(TextBox _textBox, string _inputText)
        {
            // 入力文字列を1文字づつ取り出しチェック
            // Accepts only printable ASCII from 0x20 to 0x7E, minus the characters listed in the
            // switch below.
            for (int i = 0; i < _inputText.Length; i++)
            {
                // charに変換
                char c = _inputText[i];

                // プロジェクターのパーミッションで使用できない文字チェック
                if ((c < 0x20) || (0x7F < c))
                {
                    // This refuses control characters such as tab, CR and LF, and any non-ASCII
                    // character such as Japanese text, so a pasted multi-line string is always
                    // refused.
                    return false;
                }

                // These printable characters are also refused, along with the space and DEL (0x7F),
                // which the range check above lets through.
                switch (c)
                {
                    case '"':  // 0x22 "
                    case '*':  // 0x2A *
                    case '+':  // 0x2B +
                    case ',':  // 0x2C ,
                    case '/':  // 0x2F /
                    case ':':  // 0x3A :
                    case ';':  // 0x3B ;
                    case '<':  // 0x3C <
                    case '=':  // 0x3D =
                    case '>':  // 0x3E >
                    case '?':  // 0x3F ?
                    case '[':  // 0x5B [
                    case '\\': // 0x5C \
                    case ']':  // 0x5D ]
                    case '`':  // 0x60 `
                    case ' ':  // 半角スペース
                    case '|':  // 0x7C |
                    case (char)0x7F:  // DEL
                        return false;
                    default:
                        break;
                }
            }
            // Empty input has nothing to refuse and is accepted.
            return true;
        }
    }
}
