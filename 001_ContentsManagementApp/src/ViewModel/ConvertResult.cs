namespace ContentsManagementApp.ViewModel
{
	//「変換」ボタンの処理結果を設定する
	public enum ConvertResult : int
	{
		/// <summary>
		/// Result of conversion; InsertNotice requests the post-conversion insertion notice.
		/// </summary>
		None,								//未処理
		Success,						//処理成功
		Failed,							//処理失敗		
		Cancel,							//キャンセル
		InsertNotice			//変換後挿入案内
	}
}
