/*
 * On Awake, passes locIdAndroid to the required LocalizedText through SetLocId, unless it is still
 * -1, in which case the text keeps its own id.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Localization
{
	[RequireComponent(typeof(Localization.LocalizedText))]
	public class LocIdPerPlatform:MonoBehaviour
	{
		public int locIdIos=-1;
		public int locIdWin=-1;
		public int locIdAndroid=-1;
		
		public void Awake()
		{
			int locId=-1;
			
			Localization.LocalizedText locText=GetComponent<Localization.LocalizedText>();
			
			
			if(locIdAndroid!=-1)
			{
				locId=locIdAndroid;
			}
			
			
			if(locId!=-1)
			{
				locText.SetLocId(locId);
			}
				
		}
	
		
	}
}
