namespace ContentsManagementApp.Common
{
	//NavigationPanel Enum クラス
	public enum NavigationPanel
	{
		/// <summary>
		/// Panels selectable from the navigation area.
		/// </summary>
		newProject,			//新規作成
		openProject,		//既存を開く
		outputProject,	//出力
		convert,				//変換
		infomation,			//周波数
		setting					//設定
	};
}
