/*
 * A singleton that picks a language on Awake, loads that language's string table into an
 * int-to-string dictionary, and serves lookups by numeric id through GetLocalizedString. The
 * language comes from Application.systemLanguage, and the inspector's localLangage replaces it
 * only in debug builds. A normal language is read as XML from a Resources text asset. EnglishDebug
 * instead scans a global file line by line with a regex. Switch tables turn the chosen language
 * name into ISO codes and CultureInfo names. LocalizedText components read Instance and
 * isDebugMode to fill their labels, and lookups made before Awake find an empty table and return
 * the missing marker.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using System.IO;
using System.Globalization;
using System.Xml.Serialization;
using System.Xml;


namespace Localization
{
    [System.Serializable]
    [ExecuteInEditMode]
    public class LocalizationManager:MonoBehaviour {
    	/// <summary>
    	/// Maps an element's text and id XML attributes to fields, for use with XmlSerializer.
    	/// </summary>
    	[System.Serializable]
    	public class Langage
    	{
    		[XmlAttribute("text")]
    		public string Text;
    		[XmlAttribute("id")]
    		public string ID;
    	}

    	
        /// <summary>
        /// The chosen value's ToString becomes _currentLangage, so each name must match a case in
        /// the switch tables and a resource file name; NONE means the system language is kept.
        /// </summary>
        public enum LocalLangage { NONE,Brazilian,Danish,Dutch,English, Finnish,French, German, Italian, Japanese, Korean, Norwegian, Russian, Spanish, Swedish, EnglishDebug };
    	
    	// General
    	private Dictionary<int,string> _localizationDictionnary=new Dictionary<int, string>();
    	/// <summary>
    	/// Set by the first instance to run Awake; any later instance destroys its own GameObject
    	/// in play mode.
    	/// </summary>
    	private static LocalizationManager s_instance;

    	//*******************************************
    	//* MetaManager
    	public const int DC_CREATION_PLAYER_NAME = 2934;
    	public const int COFW_PP_TITLE_CONGRATULATIONS = 3298;
    	public const int COFW_PP_CONGRATULATIONS = 2831;
    	public const int SCV_PP_NOT_ENOUGHT_COIN = 2718;
    	public const int SCV_PP_NOT_VIP = 2719;
    	public const int META_PP_TITLE_QUIT_ROOM = 2777;
    	public const int META_PP_CLOSE_IN = 2778;
        public const int META_PP_END_SONG = 2942;
    	public const int META_PP_OK = 2657;
        public const int META_PP_YES = 2689;
        public const int META_PP_NO = 2688;
        public const int META_PP_CANCEL = 2957;
        public const int META_PP_WARNING = 2941;
        public const int META_PP_LATER = 3042;
        public const int META_PP_LEAVE_MAP = 2674;
        public const int META_PP_LEAVE_ROOM = 2672;
        public const int META_PP_TITLE_WHAT_WANNA_DO = 2773;
        public const int MAINT_MAINTENANCE_TITLE  = 3405;
        public const int MAINT_MAINTENANCE_BASE  = 3406;
        public const int MAINT_MAINTENANCE_TIMER  = 3466;
        public const int MAINT_UPCOMING_TITLE  = 3403;
        public const int MAINT_UPCOMING_BASE  = 3465;
        public const int MAINT_UPCOMING_DURATION  = 3404;
        public const int SCR_ZEROSCORE = 3444;
    	
    	//************************************************
    	//* DancerCard
    	//*
    	public const int DCARD_PP_PLAYER_SING  = 2934;
    	public const int DCARD_PP_PLAYER_PLUR  = 2935;
    	public const int DCARD_FTUE_TEXT_PLAYER_NAME = 2830;
    	public const int DCARD_FTUE_TEXT_AVATAR_FLAG = 3189;
    	//************************************************
    	//* CoverFlow
    	//*
    	public const int CVF_VW_FAVORITES_CAT = 2936;
    	public const int CVF_FTUE_FREESONG = 2833;
    	public const int CVF_SLAVE_ROOM_MASTER_NAME = 2931;
    	
    	//************************************************
    	//* ReleasePack
    	//*
    	public const int RB_PP_UNLOCKED_SONGS = 2727;
    	public const int RB_PP_JD2016_PACK = 2728;
    	public const int RB_PP_GOLD_DIAMOND_AVATARS = 2729;
    	
    	//************************************************
    	//* PopupPurchase
    	//*
        public const int PP_GO_TO_SHOP = 2956;
        public const int TITLE_PLAYER_PAID_ADS_REMOVED = 2937;
    	public const int PROMO_BANNER_BEST_VALUE = 2992;
    	public const int PROMO_BANNER_HOT = 2990;
    	public const int PROMO_BANNER_NEW = 2993;
    	public const int PROMO_BANNER_POPULAR = 2991;
    	public const int PROMO_BANNER_SPECIAL_OFFER = 2994;
    	public const int PP_PURCHASE_COMPLETE = 3139;
    	public const int PP_ERROR_OCCURED = 3140;
    	public const int PP_NOT_ENOUGHT_COIN = 3141;
        public const int PP_ERROR_HOUSTON = 3304;
    	public const int PP_BUY_THIS_ITEM = 2779;
    	public const int PP_DESCRIPTION_VIP_PASS = 2947;
    	public const int PP_COIN = 2043;
    	public const int PP_EQUIP_AVATAR = 3352;
    	public const int PP_CAMERA_PERMISSION_CUSTOM = 3041;
    	public const int PP_LOADING_ROOM = 2767;
    	public const int PP_YOURE_IN_DANCE_ROOM = 2765;
    	public const int PP_WRONG_ROOM_NUMBER = 2768;
    	public const int PP_ERROR_ONBOARDING = 3316;
        public const int PP_YOURE_ROOM_MASTER = 2683;
        public const int PP_OTHER_PLAYER_IS_ROOM_MASTER = 2932;
    	
    	//************************************************
    	//* ChromecastManager
    	public const int CC_NO_CHROMECAST_DETECTED = 2958;
    	
    	//*
    	//**********************************************
    	//* NetworkConnexion
    	
    	public const int CC_CHROMECAST_DISCONNECTED = 3205;
    	public const int CC_CHROMECAST_DISCONNECT_BUTTON = 3125;

    	public const int NET_TRYING_TO_RECONNECT = 3137;
    	public const int NET_UNABLE_TO_RECONNECT = 3138;
    	public const int PP_TRY_AGAIN = 2759;
    	public const int PP_PROTOCOL_SHOULD_UPDATE = 3291; 
    	
    	
    	//*
    	//**********************************************
    	//* WebViewGGP
    	
    	public const int PP_WEBVIEW_GGP = 3299; 
    	
    	//*
    	//**********************************************
    	//* AppController
    	
    	public const int RESTORE_PURCHASE_PROCESS = 2995; 
    	public const int RESTORE_PURCHASE_OK = 2996; 
    	public const int RESTORE_PURCHASE_NOTHING = 2997;
    	
    	public const int GENERIC_ERROR = 3432;
    	public const int LOADING_MSG = 2682;
    	
    	//*
    	//**********************************************
    	//* RateUs
    	
    	public const int RATE_US_PP_DO_YOU_LOVE = 3389;
    	public const int RATE_US_PP_LET_US_KNOW = 3390;
    	public const int RATE_US_PP_I_LOVE_GAME = 3387;
    	public const int RATE_US_PP_TELL_US_WHY = 3388;
    	
    	//*
    	//**********************************************
    	//* DiscSpacePopup
    	
    	public const int NOT_ENOUGH_DISK_SPACE_HEADING = 3391;
    	public const int NOT_ENOUGH_DISK_SPACE_MESSAGE = 3392;
    	public const int NOT_ENOUGH_DISK_SPACE_BUTTON_TEXT = 3393;
    	
    	//*
    	//**********************************************
    	//* CoinRegeneration
    	
		public const int REGEN_MORE_COIN_IN = 3410;
		public const int REGEN_NOT_ENOUGHT_COIN	 = 3419;
		public const int REGEN_AMOUNT_COIN_IN = 3410;
		public const int REGEN_FULL_IN = 3420;
		public const int REGEN_WELCOME_BACK = 3425;
		public const int REGEN_CONTINUE_PLAY = 3421;
		public const int REGEN_WATCH_A_VIDEO = 3422;
		public const int REGEN_VIDEO_LEFT_TODAY = 3424;
		public const int REGEN_GO_VIP = 2711;
		public const int REGEN_BUY_COIN = 3423;
		
		public const int REGEN_LOCALNOTIF_BODY	 = 3407;
		
		
    	//*
    	//**********************************************
    	//* CompensationPopup
    	
		public const int AUTO_COMPENSATION_TITLE = 3475;
		public const int AUTO_COMPENSATION_MESSAGE = 3476;
    	
		public const int INTROPRICE_1MONTH_DISCOUNT = 3529;
		public const int INTROPRICE_MONTHS_DISCOUNT = 3530;
		public const int INTROPRICE_YEAR_DISCOUNT = 3531;
		public const int INTROPRICE_1MONTH_FREE = 3534;
		public const int INTROPRICE_MONTHS_FREE = 3535;
		
		
    	/// <summary>
    	/// When true, every found string is prefixed with its id, e.g. id 42 gives "[42] " before
    	/// the text; LocalizedText watches this flag and redraws when it flips.
    	/// </summary>
    	public bool isDebugMode=false;
    	
    	/// <summary>
    	/// Applies only in debug builds, except EnglishDebug, which switches to the global source
    	/// file in any build.
    	/// </summary>
    	[Header("If NONE, will put the default app langage")]
    	public LocalLangage localLangage=LocalLangage.NONE;
    	
		/// <summary>
		/// A SystemLanguage or LocalLangage name such as "French"; null until Awake has run.
		/// </summary>
		private string _currentLangage;
    	
    	
        /// <summary>
        /// Null until the first Awake, so callers check for null before use.
        /// </summary>
        public static LocalizationManager Instance
    	{
    		get
            {
                return s_instance;
            }
    	}
    
    	public string CurrentLangage
    	{
    		get
    		{
    			return _currentLangage;
    		}
    	}
        
        // Save the instance of our class
        void Awake() 
        {   
            // The instance is registered before parsing. A duplicate only returns from
            // _InitiliazeInstance and still parses its own table, because Destroy takes effect
            // later in the frame.
            _InitiliazeInstance();
    	    _HandleLocalizationLangage();
            
        }
    	
    	/// <summary>
    	/// Maps the current language name to a two-letter code; Brazilian and Portuguese both give
    	/// "pt", and any other name, including null before Awake, falls to "en".
    	/// </summary>
    	public string ComputeLanguageCode()
    	{
    		switch(_currentLangage)
    		{
    			case "Brazilian":
    				return "pt";
				case "Portuguese":
					return "pt";
				case "Danish":
					return "da";
    			case "Dutch":
    				return "nl";
    			case "English":
    				return "en";
				case "Finnish":
					return "fi";
    			case "French":
    				return "fr";
    			case "German":
    				return "de";
    			case "Italian":
    				return "it";
    			case "Japanese":
    				return "ja";
    			case "Korean":
    				return "ko";
    			case "Norwegian":
    				return "no";
				case "Russian":
					return "ru";
				case "Spanish":
					return "es";
				case "Swedish":
					return "sv";
				case "EnglishDebug":
					return "en";
    			default:
    				return "en";
    		}
    	}

        /// <summary>
        /// Reverse of ComputeLanguageCode for codes only; "pt" always comes back as "Brazilian",
        /// and an unknown code returns null, which callers must handle.
        /// </summary>
        public string ComputeLanguage(string code)
        {
            switch (code)
            {
                case "pt":
                    return "Brazilian";
                case "da":
                    return "Danish";
                case "nl":
                    return "Dutch";
                case "en":
                    return "English";
                case "fi":
                    return "Finnish";
                case "fr":
                    return "French";
                case "de":
                    return "German";
                case "it":
                    return "Italian";
                case "ja":
                    return "Japanese";
                case "ko":
                    return "Korean";
                case "no":
                    return "Norwegian";
                case "ru":
                    return "Russian";
                case "es":
                    return "Spanish";
                case "sv":
                    return "Swedish";
                default:
                    return null;
            }
        }
    	
    	/// <summary>
    	/// Gives the culture name used for formatting; Norwegian maps to "nb-NO", and English,
    	/// EnglishDebug and any unknown name map to "en-GB".
    	/// </summary>
    	string _ComputerCultureInfoLang()
    	{
    		switch(_currentLangage)
    		{
    			case "Brazilian":
    				return "pt-BR";
				case "Portuguese":
					return "pt-PT";
				case "Danish":
					return "da-DK";
    			case "Dutch":
    				return "nl-NL";
    			case "English":
    				return "en-GB";
				case "Finnish":
					return "fi-FI";
    			case "French":
    				return "fr-FR";
    			case "German":
    				return "de-DE";
    			case "Italian":
    				return "it-IT";
    			case "Japanese":
    				return "ja-JP";
    			case "Korean":
    				return "ko-KR";
    			case "Norwegian":
    				return "nb-NO";
				case "Russian":
					return "ru-RU";
				case "Spanish":
					return "es-ES";
				case "Swedish":
					return "sv-SE";
				case "EnglishDebug":
					return "en-GB";
    			default:
    				return "en-GB";
    		}
    	}
    	
    	public CultureInfo GetCurrentCulture()
    	{
    		string culture=_ComputerCultureInfoLang();
    		// A new CultureInfo is built on each call, so callers that format often may want to
    		// keep the result.
    		return new CultureInfo(culture);
    	}
    	
    	/// <summary>
    	/// Joins the device's Android language and country with a hyphen, e.g. "fr" and "FR" give
    	/// "fr-FR"; it makes two Java calls and does not use _currentLangage.
    	/// </summary>
    	public string TwoLetterLang()
    	{
    		return GetSystemLanguage()+"-"+GetSystemCountry();
    	}
    	
    	
    	void _HandleLocalizationLangage()
    	{
    		// The enum name can be any SystemLanguage value, such as "Portuguese" or "Unknown";
    		// names with no matching file fall back to the English file during parsing.
    		SystemLanguage langCode=Application.systemLanguage;
    		_currentLangage=langCode.ToString();
    		
    		if(Debug.isDebugBuild)
    		{
    			if(localLangage!=LocalLangage.NONE)
    			_currentLangage=localLangage.ToString();
    		}
    		// This check sits outside the debug-build test, so EnglishDebug in the inspector
    		// selects the global file even in release builds.
    		if(localLangage==LocalLangage.EnglishDebug)
    			_ParsingXMLFinalTodictionnary();
    		else 
    			_ParsingXMLToDictionnary(_currentLangage);
    		Debug.Log("LocalizationManager: language is "+_currentLangage);
    	}
    	
        
        // Initialize the singleton instance.
        private void _InitiliazeInstance()
        {
            if(Application.isPlaying)
            {
                // Don't destroy this object when changing scene
                DontDestroyOnLoad(gameObject);
            }
            // Make us the singleton instance.
            if(s_instance != null)
            {
                if(Application.isPlaying) { Destroy(gameObject); }
                return;
            }
            
            s_instance = this;
        }
    	
    	/// <summary>
    	/// Wraps a string in a readable stream. The writer is flushed and the position reset to 0
    	/// so that reading starts at the first character, and the writer is not disposed because
    	/// that would also close the stream.
    	/// </summary>
    	private Stream GenerateStreamFromString(string s)
    	{
    		var stream = new MemoryStream();
    		var writer = new StreamWriter(stream);
    		writer.Write(s);
    		writer.Flush();
    		stream.Position = 0;
    		return stream;
    	}
    	
    	/// <summary>
    	/// Builds the table by scanning text lines, not by parsing XML. A line counts only if it
    	/// contains "&lt;l", "id", "text" and "orderIndex", and for a duplicate id the first text
    	/// wins.
    	/// </summary>
    	void _ParsingXMLFinalTodictionnary()
    	{
			string line;
    		int locID=0;
    		string locText=string.Empty;
    		_localizationDictionnary.Clear();
			TextAsset asset;
			
			// The cast fails with an exception if the resource is not a TextAsset; if the resource
			// is missing, the next line dereferences null.
			asset=(TextAsset)Resources.Load("Localization/oasis__global");
			StreamReader lines=new StreamReader(GenerateStreamFromString(asset.text));
			
			
			while((line = lines.ReadLine()) != null)
			{
                
			if (line.Contains("<l") && line.Contains("id") && line.Contains("text") && line.Contains("orderIndex"))
			{
    			// Each match is either id="..." or text="..."; a quoted value cannot itself
    			// contain a double quote, so it ends at the first closing quote.
    			foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(line, @"(id=""([^""]*)""|text=""([^""]*)"")"))
    			{
        			string _value=match.ToString();
        			if(_value.Contains("id=\""))
        			{
        				// Substring(4) drops the four characters id=" and TrimEnd drops the
        				// closing quote, e.g. id="42" becomes "42" and then 42; int.Parse throws
        				// on a non-numeric id.
        				string _id=_value.Substring(4);
	        			string _id2=_id.TrimEnd('"');
	        			locID=int.Parse(_id2);
        			}
    				
    				if(_value.Contains("text=\""))
        			{
        				// Substring(6) drops the six characters text=" and TrimEnd removes the
        				// closing quote.
        				string _value2=_value.Substring(6);
        				locText=_value2.TrimEnd('"');
        			}
    			}
    				
    			// locID and locText are declared outside the loop, so they hold the values from
    			// the last matches found; ContainsKey keeps the first entry for an id.
    			if(!_localizationDictionnary.ContainsKey(locID))
    			{
    				this._localizationDictionnary.Add(locID,locText);
    			}
			}
			}

    	}
    	
    	/// <summary>
    	/// Turns the language name into a resource name by lowercasing it: "French" gives "french",
    	/// "English" gives "english final" and "Portuguese" gives "brazilian".
    	/// </summary>
    	void _ParsingXMLToDictionnary(string langage)
    	{
            string prefixedLangage = langage.ToLower();
            if (prefixedLangage == "english" || prefixedLangage == "debuglangage")
            {
                prefixedLangage = "english final";
            }
            else if (prefixedLangage == "portuguese")
            {
                prefixedLangage = "brazilian";
            }   
			TextAsset asset;
			asset=(TextAsset)Resources.Load("Localization/oasis_"+prefixedLangage);
			// When no file exists for the language, the English final file is used instead.
			if(asset==null)
				asset=(TextAsset)Resources.Load("Localization/oasis_english final");
			
			XmlDocument doc=new XmlDocument();
			// With no resolver, the document's DTD and external references are not fetched while
			// loading.
			doc.XmlResolver=null;
			doc.LoadXml(asset.text);
			XmlElement root=doc.DocumentElement;
			_localizationDictionnary.Clear();
    		// Expects exactly two levels under the root: groups, then entries that each carry id
    		// and text attributes. A missing attribute throws, and a duplicate id makes
    		// Dictionary.Add throw.
    		for (int i = 0; i < root.ChildNodes.Count; i++)
    		{ 
    			XmlNode parentNode=root.ChildNodes[i];
    			int _count=parentNode.ChildNodes.Count;
		
    			for (int j=0;j<_count;j++)
    			{
    				XmlNode childNode=parentNode.ChildNodes[j];
    				int _locID=int.Parse(childNode.Attributes["id"].Value);
    				string _text=childNode.Attributes["text"].Value;
    				this._localizationDictionnary.Add(_locID,_text);
    			}
    		    
    		}
    	}

    	
    	/// <summary>
    	/// Returns an empty string for id 0, and for an id found with empty text, which is also
    	/// logged. An unknown id gives "&lt;MISSING_PHONE:id&gt;". Otherwise arguments are applied,
    	/// then the debug prefix, e.g. "{0} left" with [3] and debug on for id 42 gives "[42] 3
    	/// left".
    	/// </summary>
    	public string GetLocalizedString(int locID, List<object> argsArray=null)
    	{
    		if(locID==0)
    		{
    			return string.Empty;
    		}
    		
    		string str;
    		if(_localizationDictionnary.TryGetValue(locID, out str))
    		{
    			if(string.IsNullOrEmpty(str))
    			{
    				Debug.LogError(gameObject.name+" : <NO LOC FOUND FOR : "+locID+">");
    				return string.Empty;
    			}
    			
    			if(argsArray != null && argsArray.Count > 0)
    			{
    				// string.Format throws a FormatException if the text uses a placeholder index
    				// beyond the argument count.
    				str = string.Format(str, argsArray.ToArray());
    			}
    			
    			if(isDebugMode)
    			{
    				str = "["+locID+"] "+str;
    			}
    			
    			return str;
    		}
		
    		return "<MISSING_PHONE:"+locID+">";
    	}
    	
    	public string GetSystemLanguage()
    	{
    
            // Calls a static Java method through JNI; the using block releases the Java class
            // reference after the call.
            using(AndroidJavaClass localeInfo = new AndroidJavaClass("com.valdemex.jd.locale.LocaleInfo"))
    		{
                return localeInfo.CallStatic<string>("getLanguage");
    		}
    	}
    
    	public string GetSystemCountry()
    	{
    
            // Same pattern as GetSystemLanguage, but it reads the device country.
            using(AndroidJavaClass localeInfo = new AndroidJavaClass("com.valdemex.jd.locale.LocaleInfo"))
    		{
                return localeInfo.CallStatic<string>("getCountry");
    		}
    	}
        
    }
}
