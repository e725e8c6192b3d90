/*
 * Folder picker contract exposing the selected folder and a dialog call returning bool.
 */
namespace ContentsManagementApp.View
{
	public interface IOpenFolderDialogService
	{
		string SelectedFolder { get; }

		//ダイアログを表示:defFolderはダイアログを開いたときに最初にフォーカスが当たるフォルダのパス、Okを押すとトレーす
		//Okを押された場合Trueを返却
		bool ShowDialog(string defFolder);
	}
}
