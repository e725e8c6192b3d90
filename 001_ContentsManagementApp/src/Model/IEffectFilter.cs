namespace ContentsManagementApp.Model
{
	/// <summary>
	/// 処理後のJPEGフォルダのパスを返す。未設定の場合は、null
	/// </summary>
	public interface IEffectFilter
	{
		/// <summary>
		/// Projectorに保存するフォルダを取得する
		/// </summary>
		/// <returns>Projectorフォルダのパスをstringで返す</returns>
		string GetTempProjectorFolder();

		/// <summary>
		/// 引数とIDが一致するShapeを使用しているかを調べる
		/// </summary>
		/// <param name="shapeID">Shape Manager内のID</param>
		/// <returns>shapeIDと一致するShapeを使用しているならtrue、そうでなければfalse</returns>
		bool IsUsedPlaylist(int shapeID);

		/// <summary>
		/// Projectorファイルを保存する
		/// </summary>
		void SaveFilter();
	}
}
