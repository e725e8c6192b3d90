/*
 * Value converters for WPF bindings. Single-value converters map strings, enums, numbers and
 * booleans to display text, Visibility or flags. Multi-value converters combine project, playlist
 * and filter state into button enabled flags, or pick data from a DayButtonVMMgrWrapper. The three
 * button converters share IsEditConverter.IsEdit, so changing which states count as editing
 * changes all three buttons. Only RadioButtonEnumConverter and RadioButtonOffConverter convert
 * back; every other ConvertBack throws.
 */
using ContentsManagementApp.Model;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.IO;
using System.Windows;
using static ContentsManagementApp.Model.ProjectDataManager;
using ContentsManagementApp.ViewModel;
using ContentsManagementApp.Common;
using System.Windows.Media.Effects;

namespace ContentsManagementApp.Converter
{
	/// <summary>
	/// ShortName→Fullname変換コンバータ
	/// </summary>
	[ValueConversion(typeof(string), typeof(string))]
	public class DayNameConverter : IValueConverter
	{
		/// <summary>
		/// ShortName→Fullname変換処理
		/// </summary>
		/// <param name="_value">変換対象</param>
		/// <param name="_targetType">Convertターゲット</param>
		/// <param name="_parameter">パラメータ</param>
		/// <param name="_culture">ｶﾙﾁｬ情報</param>
		/// <returns>変換結果</returns>
		object IValueConverter.Convert(object _value, Type _targetType, object _parameter, CultureInfo _culture)
		{
			// Day names are taken from a Gregorian-calendar format even when the culture's default
			// calendar is something else.
			var _dateInfo = GetCurrentDateFormat();

			var _dayShortNames = _dateInfo.ShortestDayNames;
			var _dayNames = _dateInfo.DayNames;

			// Index i pairs a weekday's shortest name with its full name, starting at Sunday, so a
			// matching short name returns the full name; no match returns null.
			for (int i = 0; i < _dayShortNames.Count(); i++)
			{
				if (_dayShortNames[i] == _value.ToString())
				{
					return _dayNames[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Fullname→ShortName変換処理(未実装)
		/// </summary>
		/// <param name="_value">変換対象</param>
		/// <param name="_targetType">Convertターゲット</param>
		/// <param name="_parameter">パラメータ</param>
		/// <param name="_culture">ｶﾙﾁｬ情報</param>
		/// <returns>変換結果</returns>
		object IValueConverter.ConvertBack(object _value, Type _targetType, object _parameter, CultureInfo _culture)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// カルチャ情報取得
		/// </summary>
		/// <returns>カルチャ情報の日付フォーマット。ｸﾞﾚｺｶﾚﾝﾀﾞｰが取得できない場合、InvariantCultureをｸﾞﾚｺｶﾚﾝﾀﾞｰにしたものを返す</returns>
		private static System.Globalization.DateTimeFormatInfo GetCurrentDateFormat()
		{
			// カルチャ情報のﾃﾞﾌｫﾙﾄｶﾚﾝﾀﾞｰがｸﾞﾚｺｶﾚﾝﾀﾞｰならカルチャ情報の日付ﾌｫｰﾏｯﾄを返す。
			if (CultureInfo.CurrentCulture.Calendar is GregorianCalendar)
			{
				return CultureInfo.CurrentCulture.DateTimeFormat;
			}

			// ﾃﾞﾌｫﾙﾄｶﾚﾝﾀﾞｰがｸﾞﾚｺｶﾚﾝﾀﾞｰでない場合、ｵﾌﾟｼｮﾝｶﾚﾝﾀﾞｰからｸﾞﾚｺｶﾚﾝﾀﾞｰを探して返す
			foreach (Calendar oCal in CultureInfo.CurrentCulture.OptionalCalendars)
			{
				if (oCal is GregorianCalendar)
				{
					// A new CultureInfo is built because the current culture's format may be
					// read-only, and setting Calendar on a read-only format throws.
					var oDataFormat = new CultureInfo(CultureInfo.CurrentCulture.Name).DateTimeFormat;
					oDataFormat.Calendar = oCal;
					return oDataFormat;
				}
			}

			// ｸﾞﾚｺｶﾚﾝﾀﾞｰがみつからなかった場合、ﾃﾞﾌｫﾙﾄﾌｫｰﾏｯﾄを変更して返す
			var dataFormat = new CultureInfo(CultureInfo.InvariantCulture.Name).DateTimeFormat;
			// This is the last resort: invariant-culture day names on a Gregorian calendar.
			dataFormat.Calendar = new GregorianCalendar();
			return dataFormat;
		}
	}

	/// <summary>
	/// Stringが空ならパラメータの値を返すコンバータ
	/// </summary>
	public class EmptyStringConverter : IValueConverter
	{
		/// <summary>
		/// A value that is not a string also counts as empty, so a non-string value is replaced by
		/// the parameter.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// 値が空でないかをチェック
			if (!string.IsNullOrEmpty(value as string))
				return value;

			// 空だったらパラメータをそのまま渡す
			return parameter;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Enumの値がパラメータの値に等しい場合trueを返すコンバータ
	/// </summary>
	public class EnumEqualConverter : IValueConverter
	{
		public object Convert(object _value, Type _targetType, object _parameter, CultureInfo _culture)
		{
			if (_value == null || _parameter == null)
			{
				return false;
			}

			// Compares the text forms, so a XAML string parameter matches the enum member with the
			// same name, case-sensitively.
			return _value.ToString() == _parameter.ToString();
		}

		public object ConvertBack(object _value, Type _targetType, object _parameter, CultureInfo _culture)
		{
			throw new NotImplementedException();
		}
	}

	public class EnumNotEqualConverter : IValueConverter
	{
		public object Convert(object _value, Type _targetType, object _parameter, CultureInfo _culture)
		{
			if (_value == null || _parameter == null)
			{
				// This mirrors EnumEqualConverter, so a missing value or parameter counts as not
				// equal.
				return true;
			}

			return _value.ToString() != _parameter.ToString();
		}

		public object ConvertBack(object _value, Type _targetType, object _parameter, CultureInfo _culture)
		{
			throw new NotImplementedException();
		}
	}

	//プロジェクト編集中かどうか
	public static class IsEditConverter
	{
		/// <summary>
		/// Any one of the three conditions makes the project count as being edited. Example: a
		/// ProjectState other than Edit or Convert, PlaylistState.idl and false give false.
		/// </summary>
		public static bool IsEdit(
			ProjectState _projectState,
			PlaylistState _playlistState,
			bool _effectFilterIsEdit)
		{
			//プロジェクト追加中はTRUE
			if (_projectState == ProjectState.Edit ||
				_projectState == ProjectState.Convert)
			{
				return true;
			}

			//プレイリスト追加中はTrue
			//プレイリスト編集中はTrue
			switch (_playlistState)
			{
				case PlaylistState.newPlaylist:
				case PlaylistState.editPlaylist:
					return true;
			}

			//新規作成中はTrue
			if (_effectFilterIsEdit) return true;

			return false;
		}
	}

	//「保存ボタン」のIsEnableをコントロールする
	[ValueConversion(typeof(bool), typeof(bool))]
	public class SaveButtonIsEnabledConverter : IMultiValueConverter
	{
		public object Convert(object[] _values, Type _targetType, object _parameter, CultureInfo _culture)
		{
			//渡される値は次のとおり
			//1個目：プロジェクト編集中かどうか
			//2個目：プレイリスト編集中かどうか
			if (_values == null ||
				_values[0] == null ||
				_values[1] == null ||
				_values[2] == null)
			{
				// Reads three values: project state, playlist state and the filter edit flag. It
				// yields null instead of a bool while any of them is unset, and otherwise enables
				// the button exactly when IsEdit returns true.
				return null;
			}

			return IsEditConverter.IsEdit(
				(ProjectState)_values[0],
				(PlaylistState)_values[1],
				(bool)_values[2]);
		}

		public Object[] ConvertBack(Object _value, Type[] _targetTypes,
			Object _parameter, CultureInfo _culture)
		{
			throw new NotImplementedException();
		}
	}

	//「プロジェクトをコピー」ボタンのIsEnableをコントロールする
	[ValueConversion(typeof(bool), typeof(bool))]
	public class CopyProjectButtonIsEnabledConverter : IMultiValueConverter
	{
		public object Convert(object[] _values, Type _targetType, object _parameter, CultureInfo _culture)
		{
			//渡される値は次のとおり
			//1個目：プロジェクト編集中かどうか
			//2個目：プレイリスト編集中かどうか
			//null以外でない場合はnullを返却する
			if (_values == null ||
				_values[0] == null ||
				_values[1] == null ||
				_values[2] == null ||
				_values[3] == null)
			{
				return null;
			}

			// If the fourth value is false, the button is enabled whatever the edit state; only
			// when it is true do the edit states decide.
			if (!(bool)_values[3])
			{
				return true;
			}

			return IsEditConverter.IsEdit(
				(ProjectState)_values[0],
				(PlaylistState)_values[1],
				(bool)_values[2]);
		}

		public Object[] ConvertBack(Object _value, Type[] _targetTypes,
			Object _parameter, CultureInfo _culture)
		{
			throw new NotImplementedException();
		}
	}

	//「出力」ボタンのIsEnableをコントロールする
	//編集中かどうかと書き込みプログレスが表示中かで変化
	[ValueConversion(typeof(bool), typeof(bool))]
	public class OutputButtonIsEnabledConverter : IMultiValueConverter
	{
		public Object Convert(Object[] _values, Type _targetType, Object _parameter, CultureInfo _culture)
		{
			//渡される値は次のとおり
			//1個目：プロジェクト編集中かどうか
			//2個目：プレイリスト編集中かどうか
			//null以外でない場合はnullを返却する
			if (_values == null ||
				_values[0] == null ||
				_values[1] == null ||
				_values[2] == null ||
				_values[3] == null ||
				_values[4] == null)
			{
				return null;
			}

			//コンテンツ読み込み時にfalseにする
			if ((bool)_values[4])
			{
				// The fifth value overrides everything else: while it is true the button is
				// disabled. Example: false there and false in the fourth value enable the button;
				// true in the fourth defers to IsEdit.
				return false;
			}

			//ボタンIsEnable設定
			if (!(bool)_values[3])
			{
				return true;
			}

			return IsEditConverter.IsEdit(
				(ProjectState)_values[0],
				(PlaylistState)_values[1],
				(bool)_values[2]);
		}

		public Object[] ConvertBack(Object _value, Type[] _targetTypes,
			Object _parameter, CultureInfo _culture)
		{
			throw new NotImplementedException();
		}
	}

	[ValueConversion(typeof(string), typeof(string))]
	class FileNameConverter : IValueConverter
	{
		public object Convert(object _value, Type _targetType, object _parameter, CultureInfo _culture)
		{
			// Returns null for a null or non-string value, and otherwise the last path segment,
			// for example dir\b.mp4 gives b.mp4.
			return Path.GetFileName(_value as string);
		}

		public object ConvertBack(object _value, Type _targetType, object _parameter, CultureInfo _culture)
		{
			throw new NotImplementedException();
		}
	}

	public class IsGreaterThanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			double _targetValue = System.Convert.ToDouble(value);
			// The parameter must be a numeric string parsed with the current culture. Example:
			// value 3 with parameter "2" gives true, and equal values give false.
			double _disIndex = double.Parse(parameter as string);

			return (_targetValue > _disIndex);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

	public class RadioButtonEnumConverter : IValueConverter
	{
		public object Convert(object _value, Type _targetType, object _parameter, CultureInfo _culture)
		{
			if (_value == null || _parameter == null)
			{
				return false;
			}

			return _value.ToString() == _parameter.ToString();
		}

		public object ConvertBack(object _value, Type _targetType, object _parameter, CultureInfo _culture)
		{
			if (_value == null || _parameter == null)
			{
				return System.Windows.Data.Binding.DoNothing;
			}

			if ((bool)_value)
			{
				// Only a checked button writes back, parsing the parameter into the bound enum
				// type. Unchecking returns DoNothing, so the source keeps the value set by the
				// newly checked button.
				return Enum.Parse(_targetType, _parameter.ToString());
			}

			return System.Windows.Data.Binding.DoNothing;
		}
	}

	public class RadioButtonOffConverter : IValueConverter
	{
		public object Convert(object _value, Type _targetType, object _parameter, CultureInfo _culture)
		{
			if (_value == null)
			{
				return false;
			}

			// Inverts in both directions, so a radio button bound through this is checked when the
			// bool is false.
			return (!(bool)_value);
		}

		public object ConvertBack(object _value, Type _targetType, object _parameter, CultureInfo _culture)
		{
			if (_value == null)
			{
				return System.Windows.Data.Binding.DoNothing;
			}

			return !((bool)_value);
		}
	}

	///<summary>
	///文字列の有無で表示/非表示を切り分ける。
	/// 空文字、もしくはNULLの場合はVisibility.Hiddenになる
	///</summary>
	[ValueConversion(typeof(string), typeof(Visibility))]
	public class ValidStringVisibilityConverter : IValueConverter
	{
		public object Convert(object _value, Type _targetType, object _parameter, CultureInfo _culture)
		{
			string strValue = _value as string;
			if (strValue != null &&
				!String.IsNullOrEmpty(strValue))
			{
				return Visibility.Visible;
			}
			// Non-string values also give Hidden, which keeps the element's layout space, unlike
			// Collapsed.
			return Visibility.Hidden;
		}

		public object ConvertBack(object _value, Type _targetType, object _parameter, CultureInfo _culture)
		{
			throw new NotImplementedException();
		}
	}

	///<summary>
	///ViewModelのIsSelectedプロパティをもとに選択アイテムを返す
	///</summary>
	public class SelectedItemsSelector : IMultiValueConverter
	{
		public object Convert(object[] _values, Type _targetType, object _parameter, CultureInfo _culture)
		{
			//選択順の配列番号（ビットマップ画像、コンテンツ、プレイリスト）
			//+先頭に選択順の配列番号を付加
			if (_values == null || _values.Count() != 4)
			{
				return null;
			}

			//先頭を選択順の配列番号へキャスト
			int _orderNum = (int)_values[0];

			//先頭の配列番号が有効値か判定
			if (_orderNum < 0 || _orderNum >= 3)
			{
				// Expects the order index first and then three candidate items, so index 0 to 2
				// maps to _values[1] to _values[3]. Example: index 1 returns _values[2].
				return null;
			}

			//選択順の配列番号に紐づいた選択アイテムを返す
			return _values[_orderNum + 1];
		}

		public object[] ConvertBack(object _value, Type[] _targetTypes, object _parameter, CultureInfo _culture)
		{
			throw new NotImplementedException();
		}
	}

	public class RimoconStringConverter : IValueConverter
	{
		public object Convert(object _value, Type _targetType, object _parameter, CultureInfo _culture)
		{
			// Compared as text, so any value whose string form is "-1" shows as empty.
			string data = _value == null ? null : _value.ToString();
			//文字列がnull、もしくはnull以外だが値が-1（受信情報がない場合に生成されるモノ）の場合は
			//表示を空にする
			if (data == null || data == "" + -1)
				return "";
			else
				return data;
		}

		public object ConvertBack(object _value, Type _targetType, object _parameter, CultureInfo _culture)
		{
			throw new NotImplementedException();
		}
	}

	//時間設定で、24時間以外を示すためのもの
	class HoursIsNot24Converter : IValueConverter
	{
		public object Convert(object _value, Type _targetType, object _parameter, CultureInfo _culture)
		{
			string data = _value as string;

			// Only the exact text "24" gives false; null and non-string values give true.
			return (data == null || data != "" + 24);
		}

		public object ConvertBack(object _value, Type _targetType, object _parameter, CultureInfo _culture)
		{
			throw new NotImplementedException();
		}
	}

	//横幅から、揮発線分の長さを除外すし、PreView用の見掛けの横幅を算出する為のもの
	[ValueConversion(typeof(double), typeof(double))]
	public class WidthConverter : IValueConverter
	{
		public object Convert(object _values, Type _targetType, object _parameter, CultureInfo _culture)
		{
			if (_values == null)
			{
				// Example: 246.0 becomes 200.0. The value must be a boxed double, because an int
				// would fail the unboxing cast.
				return null;
			}

			//揮発端分を加味した長さを算出
			return ((double)_values) - 46.0;
		}

		public object ConvertBack(object _value, Type _targetTypes, object _parameter, CultureInfo _culture)
		{
			throw new NotImplementedException();
		}
	}


	public class EventDispViewModelConverter : IMultiValueConverter
	{
		public object Convert(object[] _values, Type _targetType, object _parameter, CultureInfo _culture)
		{
			if (_values == null || _values.Count() < 3 || 
				_values[0] == null || _values[1] == null || _values[2] == null)
			{
				return null;
			}

			//VMWrapper格納ダイアログのアイテムリストが格納される
			var _vmWrapper = _values[0] as DayButtonVMMgrWrapper;
			if (_vmWrapper == null)
			{
				return null;
			}
			
			//ビューモデルを取得する
			var _vm = _vmWrapper.Get((DateTime)_values[1]);

			//１つ表示枠は22表示とする。(12+10)
			var _wholeCount = (int)((double)_values[2] / 22);

			// Each entry takes 22 units of the third value. Example: 100 truncates to 4 entries,
			// and anything under 22 still asks for one.
			if (_wholeCount < 1)
			{
				_wholeCount = 1;
			}

			//表示リストを取得する
			return _vm.GetDispList(_wholeCount);
		}

		public object[] ConvertBack(object _value, Type[] _targetTypes, object _parameter, CultureInfo _culture)
		{
			throw new NotImplementedException();
		}
	}

	public class LockIconConverter : IMultiValueConverter
	{
		public object Convert(object[] _values, Type _targetType, object _parameter, CultureInfo _culture)
		{
			if (_values == null || _values.Count() < 2 ||
				_values[0] == null || _values[1] == null)
			{
				return null;
			}

			//VMWrapper格納ダイアログのアイテムリストが格納される
			var _vmWrapper = _values[0] as DayButtonVMMgrWrapper;
			if (_vmWrapper == null)
			{
				return null;
			}

			// The DateTime picks the day's view model from the wrapper, and its lock icon is
			// returned.
			return _vmWrapper.Get((DateTime)_values[1]).LockIcon;
		}

		public object[] ConvertBack(object _value, Type[] _targetTypes, object _parameter, CultureInfo _culture)
		{
			throw new NotImplementedException();
		}
	}

	public class EventButtonEnableConverter : IMultiValueConverter
	{
		public object Convert(object[] _values, Type _targetType, object _parameter, CultureInfo _culture)
		{
			if (_values == null || _values.Count() < 2)
			{
				return false;
			}

			// The as-cast yields null for non-bools, so the button is enabled only when the first
			// value is exactly false and the second exactly true. Example: (false, true) gives
			// true and (null, true) gives false.
			return (((_values[0] as bool?) == false)
					&& ((_values[1] as bool?) == true));
		}

		public object[] ConvertBack(object _value, Type[] _targetTypes, object _parameter, CultureInfo _culture)
		{
			throw new NotImplementedException();
		}
	}

}//namespace
