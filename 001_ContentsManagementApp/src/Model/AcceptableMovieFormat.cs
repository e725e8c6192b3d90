namespace ContentsManagementApp.Model
{
	public enum AcceptableMovieFormat
	{
		/// <summary>
		/// Which movie containers are accepted on import.
		/// </summary>
		MP4_AVI,		//AVI,MP4のみ受付
		MP4_only,		//MP4のみ受付
		AVI_only,		//AVIのみ受付
	}
}
