using ContentsManagementApp.ViewModel;
using System.Windows;

namespace ContentsManagementApp.View
{
	/// <summary>
	/// Shows dialogs for a view model and can create dialog services for other window types.
	/// </summary>
	public interface IDialogService : ICreateDialogService
	{
		///<summary>
		///ダイヤログを表示する。OKの場合true, キャンセルの場合false
		///</summary>
		bool ShowDialog(DialogViewModelBase vm);

		///<summary>
		///ダイヤログを表示する。OKの場合true, キャンセルの場合false
		///メインのUIはブロックしないので使用を許可する
		///</summary>
		bool ShowDialogNotBlockingConversion(DialogViewModelBase vm);

		///<summary>
		/// 別のメソッドで使われたFolderSelectionDialogを保持しているIOpenFolderDialogServiceを生成する
		///</summary>
		IOpenFolderDialogService CreateOpenFolderDialog();
	}
}
