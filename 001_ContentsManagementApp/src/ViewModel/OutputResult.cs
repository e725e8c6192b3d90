namespace ContentsManagementApp.ViewModel
{
	//「出力」ボタンの処理結果を設定する
	public enum OutputResult : int
	{
		/// <summary>
		/// Result of the output operation.
		/// </summary>
		None,					//未処理
		Success,			//処理成功
		Failed,				//処理失敗
		Cancel				//キャンセル
	}
}
