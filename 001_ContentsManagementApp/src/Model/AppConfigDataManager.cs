/*
 * Keeps the single shared settings object and maintains its recent lists of project folders and
 * network projectors. It also stores projector passwords encrypted with Windows DPAPI for the
 * current user. Both lists keep the newest entry at index 0 and drop the last entry when full.
 * Import and Export read and write the settings through ConfigXml at configPath. They do nothing
 * while configPath is null, and they log failures instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ContentsManagementApp.Model
{

	public class AppConfigDataManager
	{
		/// <summary>
		/// Created eagerly when the class is first used; GetInstance returns this object.
		/// </summary>
		static private AppConfigDataManager instance = new AppConfigDataManager();
		public AppConfigData configData;
		public string configPath { get; set; }

		const int RECENT_FILE_MAX_NUM = 100;
		const int RECENT_PROJECTOR_MAX_NUM = 50;

		private AppConfigDataManager()
		{
			this.configData = new AppConfigData();
			this.configPath = null;
		}

		public static AppConfigDataManager GetInstance() => instance;

		public void RecentFolderListUpdate(string projRootFolder)
		{
			// Null paths and folders that are not present on disk are not recorded.
			if (projRootFolder == null || !Directory.Exists(projRootFolder)) {
				return;
			}

			if (this.configData.recentFolders.Contains(projRootFolder)) {
				// Every copy of an existing path is removed, and the path is re-added at the
				// front, so it moves to the top without growing the list; string.Equals compares
				// exactly and is case-sensitive.
				this.configData.recentFolders.RemoveAll(projRootFolder.Equals);
			}
			else if (this.configData.recentFolders.Count >= RECENT_FILE_MAX_NUM) {
				// Reached only for a new path when the list is full: at 100 entries the last one
				// (index 99) is dropped, and the insert below brings the count back to 100.
				this.configData.recentFolders.RemoveAt(99);
			}
			this.configData.recentFolders.Insert(0, projRootFolder);
		}

		public void RecentProjectorListUpdate(NetworkProjectorInfo recentProjector, bool isUpload)
		{
			if(recentProjector == null) {
				return;
			}

			List<NetworkProjectorInfo> sameProjectorList = null;
			if (isUpload) {
				// An upload matches only an entry with the same name and the same IP address.
				sameProjectorList = 
					this.configData.recentNetworkProjectorList
						.Where(projector => projector.ProjectorName == recentProjector.ProjectorName && projector.IpAddress == recentProjector.IpAddress)
						.ToList();
			}
			else {
				// Otherwise any entry with the same name matches, whatever its address.
				sameProjectorList =
					this.configData.recentNetworkProjectorList
						.Where(projector => projector.ProjectorName == recentProjector.ProjectorName)
						.ToList();
			}

			//	同じプロジェクター名をもつプロジェクターが存在した場合
			if (sameProjectorList != null && sameProjectorList.Count > 0) {
				ChangeRecentProjectorListOrder(sameProjectorList);

				//	ファイル更新の場合は、IPアドレス表示を変更
				if (!isUpload && sameProjectorList.Any(projector => projector.IpAddress == recentProjector.IpAddress) == false) {
					// Example: with the list [A@ip1, B@ip2] and a non-upload update for A@ip3,
					// A@ip1 moves to the front; no match has ip3, so a copy of A@ip3 goes ahead of
					// it, giving [A@ip3, A@ip1, B@ip2].
					AddRecentProjectorList(recentProjector);
				}
			}
			//	同じプロジェクター名が存在しない場合
			else {
				AddRecentProjectorList(recentProjector);
			}
		}

		private void AddRecentProjectorList(NetworkProjectorInfo recentProjector)
		{
			if (this.configData.recentNetworkProjectorList.Count >= RECENT_PROJECTOR_MAX_NUM) {
				// At 50 entries the last one (index 49) is removed, so the insert keeps the list
				// at 50.
				this.configData.recentNetworkProjectorList.RemoveAt(49);
			}
			// Stores a new NetworkProjectorInfo built from the argument, not the caller's own
			// object.
			this.configData.recentNetworkProjectorList.Insert(0, new NetworkProjectorInfo(recentProjector));
		}

		private void ChangeRecentProjectorListOrder(List<NetworkProjectorInfo> sameProjectorList)
		{
			//	指定したプロジェクターを削除し指定したプロジェクターを指定した位置に挿入
			foreach (NetworkProjectorInfo projector in sameProjectorList) {
				this.configData.recentNetworkProjectorList.Remove(projector);
			}
			// The matches return to the front in the order they were found.
			this.configData.recentNetworkProjectorList.InsertRange(0, sameProjectorList);
		}

		public void SaveUploadProjectorAuthenticationInfo(NetworkProjectorInfo uploadProjector)
		{
			if(uploadProjector == null) { return; }

			// An entry with the same name and IP must already be in the list, for example one
			// added by RecentProjectorListUpdate with isUpload true.
			NetworkProjectorInfo configRecentProjector
				= this.configData.recentNetworkProjectorList
					.Where(projector => projector.ProjectorName == uploadProjector.ProjectorName && projector.IpAddress == uploadProjector.IpAddress)
					.FirstOrDefault();

			// The password must not be null. It is encrypted with DPAPI in CurrentUser scope and
			// stored as Base64, so only the same Windows user can decrypt it through
			// LoadUploadProjectorAnthenticationInfo.
			byte[] passwordEncryption = ProtectedData.Protect(Encoding.UTF8.GetBytes(uploadProjector.Password), null, DataProtectionScope.CurrentUser);

			configRecentProjector.UserName = uploadProjector.UserName;
			configRecentProjector.Password = Convert.ToBase64String(passwordEncryption);
		}

		public void LoadUploadProjectorAnthenticationInfo(NetworkProjectorInfo uploadProjector)
		{
			if (uploadProjector == null) { return; }

			NetworkProjectorInfo configRecentProjector
				= this.configData.recentNetworkProjectorList
					.Where(projector => projector.ProjectorName == uploadProjector.ProjectorName && projector.IpAddress == uploadProjector.IpAddress)
					.FirstOrDefault();

			uploadProjector.UserName = configRecentProjector.UserName;

			// When no password is stored, the caller's Password keeps its current value and only
			// the user name is copied.
			if(!String.IsNullOrEmpty(configRecentProjector.Password)) {
				byte[] passwordDecryption = ProtectedData.Unprotect(Convert.FromBase64String(configRecentProjector.Password), null, DataProtectionScope.CurrentUser);
				uploadProjector.Password = Encoding.UTF8.GetString(passwordDecryption);
			}
		}

		public void Export()
		{
			if (this.configPath == null) {
				return;
			}
			try {
				ConfigXml xml = new ConfigXml(this.configPath);
				xml.Export(this.configData);
			}
			catch (Exception ex) {
				// Failures are logged and swallowed, so the caller gets no sign that saving
				// failed.
				App.LogException(ex);
			}
		}

		public void Import()
		{
			try {
				if (this.configPath != null) {
					if (File.Exists(this.configPath)) {
						ConfigXml xml = new ConfigXml(this.configPath);
						// configData is passed by ref, so ConfigXml may replace the object; when
						// the file is missing, the current values stay.
						xml.Import(ref this.configData);
					}
				}
			}
			catch (Exception ex) {
				App.LogException(ex);
			}
		}
	}
}
