/*
 * Plain public fields for the application settings; the constructor gives each one a starting
 * value, and those values stay in force when no saved settings are loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;


namespace ContentsManagementApp.Model
{
	public class AppConfigData
	{
		public List<string> recentFolders;
		public List<NetworkProjectorInfo> recentNetworkProjectorList;
		public int[] colorFilterCustom;
		public string newProjectFolder;
		public string convertInputFolder;
		public string convertOutputFolder;
		public string contentsVideoFolder;
		public string contentsPictureFolder;
		public string customFilterFolder;
		public int playlistContentsTab;
		public string projectorResolution;
		public AcceptableMovieFormat projectType;
		public int previewVolume;
		public bool isPlacementValid;
		public MainWindow.WINDOWPLACEMENT prevPlacement;

		public AppConfigData()
		{
			this.recentFolders = new List<string>();
			this.recentNetworkProjectorList = new List<NetworkProjectorInfo>();
			// Sixteen custom filter colors, each starting as 0x00ffffff, which has the low 24 bits
			// set and the top byte zero.
			this.colorFilterCustom = new int[16];
			for (int i = 0; i < this.colorFilterCustom.Count(); i++) {
				this.colorFilterCustom[i] = 0x00ffffff;
			}
			this.projectorResolution = ProjectorResolution.DefaultElement;
			this.projectType = AcceptableMovieInfo.DefaultID;
			this.previewVolume = 50;
			// Starts at -1, which is outside the range of any list index.
			this.playlistContentsTab = -1;
			// Starts false, while prevPlacement keeps its default value.
			this.isPlacementValid = false;
		}
	}
}
