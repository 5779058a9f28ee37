/*
 * Serializable record of session, play-time, device and wallet values, with no behavior of its
 * own.
 */
using System;

namespace WelsaRix
{
	[Serializable]
	public class Tracking_HeaderAttribute
	{
		public string dancerCardID;
		public int sessionNb;
		public int totalPlaytime;
		public int totalDancetime;
		public int playerMapNb;
		public string hardware;
		public string osVersion;
		public string connectionType;
		public string appVersion;
		public string secondScreen;
		public int walletTotal;
	}
}
