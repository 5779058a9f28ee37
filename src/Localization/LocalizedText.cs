/*
 * Keeps a UI Text filled with the LocalizationManager string for _locId. The text can be
 * uppercased and shortened with an ellipsis to fit the rect width, and one kind of line-break
 * marker is turned into a real newline. It refreshes on OnEnable, on SetLocId once enabled, every
 * frame in the editor, and in play mode when the manager's isDebugMode flips. An id of 0 or below
 * skips lookup and works on the raw text.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

namespace Localization
{
	[System.Serializable]
	[RequireComponent(typeof(Text))]
	[ExecuteInEditMode]
	public class LocalizedText:MonoBehaviour
	{
		[SerializeField]
		private int _locId=-1;
		[SerializeField]
		private bool 	_upperCase=false;
		[SerializeField]
		private bool 	_ellipsis=false;
		[SerializeField]
		private bool 	_autoscroll=false;
		
		// internal
		UnityEngine.UI.Text _textComponent;
		RectTransform _siblingRectTransform;
		List<object> _locArgs;
		/// <summary>
		/// Holds the last isDebugMode value seen, so Update can detect a flip and redraw once.
		/// </summary>
		bool			_isDebugModeChanged;

		void Start()
		{
			LocalizationManager loc=LocalizationManager.Instance;
			if(loc!=null)
			{
				this._isDebugModeChanged=loc.isDebugMode;
			}
		}
		
		void OnEnable()
		{
			_textComponent=GetComponent<UnityEngine.UI.Text>();
			_siblingRectTransform=GetComponent<RectTransform>();
			SetText();

		}		
		
		public void SetLocId(int id, List<object> argList=null)
		{
			_locId=id;
			_locArgs=argList;
			if(_textComponent!=null){ //Component is initialized only once OnEnable() has run. This function is public so its likely called before that if the Localized object is disabled
				SetText();
			}
		}
		
		void Update()
		{
			// In the editor, texts are refreshed every frame so labels preview live. In play mode
			// they are redrawn only when the manager's debug flag flips, and only while the
			// instance exists.
			if(!Application.isPlaying)
			{
				_textComponent=GetComponent<UnityEngine.UI.Text>();
				_siblingRectTransform=GetComponent<RectTransform>();
				SetText();   
			}else{
				LocalizationManager loc=LocalizationManager.Instance;
				if(loc!=null && this._isDebugModeChanged!=loc.isDebugMode)
				{
					SetText();
					this._isDebugModeChanged=loc.isDebugMode;
				}
			}
		}
		
		
		/// <summary>
		/// With _locId above 0 but no manager instance, the text is left unchanged. With _locId at
		/// 0 or below in uppercase mode and no rawText, the current text is uppercased in place,
		/// while in non-uppercase mode a null rawText leaves it as it is.
		/// </summary>
		public void SetText(string rawText=null)
		{
			if(_textComponent==null)
			{
				_textComponent=GetComponent<UnityEngine.UI.Text>();
			}

			LocalizationManager loc=LocalizationManager.Instance;
			
			bool _isArgsSet=_locArgs!=null && _locArgs.Count>0;
			
			if(_upperCase)
			{
				if(_locId>0)
				{
					if(loc!=null)
					{
						_textComponent.text=LocalizationManager.Instance.GetLocalizedString(_locId, _isArgsSet?_locArgs:null).ToUpper();
					}
				}else{
					if(rawText!=null)
						_textComponent.text=rawText.ToUpper();
					else
						_textComponent.text=_textComponent.text.ToUpper();
				}
				
			}else
			{
				if(_locId>0)
				{
					if(loc!=null)
					{
						_textComponent.text=LocalizationManager.Instance.GetLocalizedString(_locId, _isArgsSet?_locArgs:null); 
					}
				}else{
					if(rawText!=null)
						_textComponent.text=rawText;
				}
			}
			
			
			// apply ellipsis after everything
			if(_ellipsis)
			{
				if(_siblingRectTransform==null)
				{
					_siblingRectTransform=GetComponent<RectTransform>();
				}

				// The ellipsis is measured against the rect width before line-break markers are
				// replaced, so the markers count toward the measured length.
				_textComponent.text=Utils.StringProcessor.ApplyEllipsis(_textComponent.text, Utils.UI.cloneGUIStyleObject(_textComponent),_siblingRectTransform.rect.width);
			}
			
			// Only the first marker kind found is replaced, e.g. text with both a literal
			// backslash-n and "<br>" keeps its "<br>".
			if(_textComponent.text.Contains("\\n")){
				_textComponent.text=_textComponent.text.Replace("\\n","\n");
			}else if(_textComponent.text.Contains("\\N")){
				_textComponent.text=_textComponent.text.Replace("\\N","\n");
			}else if(_textComponent.text.Contains("<br>")){
				_textComponent.text=_textComponent.text.Replace("<br>","\n");
			}else if(_textComponent.text.Contains("<BR>")){
				_textComponent.text=_textComponent.text.Replace("<BR>","\n");
			}
			
		}
		
	}
}
