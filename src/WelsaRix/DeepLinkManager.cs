/*
 * Turns a deep-link URL into a screen. HandleDeepLink validates the URL through StringProcessor,
 * parses its query and replaces the placeholder value "player" in the id parameter with the
 * current player id. It then asks UIManager to wait until conditionToIdle holds before showing
 * anything. For the WelsaRix URL type it shows the matching in-app view; any other valid URL opens
 * in the generic web view popup. onComplete receives the ID of the view that was shown; an invalid
 * URL returns at once and onComplete is never called.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Utils;
using WebSocketSharp;
using WebSocketSharp.Net;

namespace WelsaRix
{
	public class DeepLinkManager : Manager
	{
		/// <summary>
		/// One substitution rule: a query value equal to valueToFind is replaced by valueToInput's
		/// text.
		/// </summary>
		private class FindAndReplaceDeepLink
		{
			public object valueToInput;

			public string valueToFind;
		}

		private static DeepLinkManager s_instance;

		public static DeepLinkManager Instance
		{
			get
			{
				return s_instance;
			}
		}

		public override void Init()
		{
			if (!(s_instance != null))
			{
				s_instance = this;
			}
		}

		public void HandleDeepLink(string URLtoParse, Func<bool> conditionToIdle, UnityAction<ControllerViewID> onComplete)
		{
			Uri uri = null;
			NameValueCollection2 viewParameters = null;
			StringProcessor.URLType validURL = StringProcessor.URIType(URLtoParse, out uri);
			if (validURL == StringProcessor.URLType.NotValid)
			{
				return;
			}
			viewParameters = HttpUtility.ParseQueryString(uri.Query);
			uri = _ReplaceParamsBaseURI(uri, viewParameters);
			// uri and viewParameters are captured by the closure, so the rewritten values are the
			// ones used once the wait ends.
			UIManager.Instance.WaitUntil(conditionToIdle, delegate
			{
				_DisplayDeepLinkScreen(uri, validURL, viewParameters, onComplete);
			});
		}

		private Uri _ReplaceParamsBaseURI(Uri uriBeforeParse, NameValueCollection2 viewParameters)
		{
			if (viewParameters == null)
			{
				return uriBeforeParse;
			}
			FindAndReplaceDeepLink findAndReplaceDeepLink = new FindAndReplaceDeepLink();
			// PlayerID is read now, when the link is handled, not when the screen is finally
			// shown.
			findAndReplaceDeepLink.valueToInput = AppCoreDatas.Instance.PlayerID;
			findAndReplaceDeepLink.valueToFind = "player";
			System.Collections.Generic.Dictionary<string, FindAndReplaceDeepLink> dictionary = new System.Collections.Generic.Dictionary<string, FindAndReplaceDeepLink>();
			dictionary.Add("id", findAndReplaceDeepLink);
			foreach (System.Collections.Generic.KeyValuePair<string, FindAndReplaceDeepLink> item in dictionary)
			{
				string text = viewParameters.Get(item.Key);
				if (!string.IsNullOrEmpty(text) && text.Equals(item.Value.valueToFind))
				{
					viewParameters.Set(item.Key, item.Value.valueToInput.ToString());
				}
			}
			// Example: ?id=player becomes ?id= followed by the current PlayerID; the other
			// parameters are rebuilt from the same collection.
			return new UriBuilder(uriBeforeParse)
			{
				Query = viewParameters.ToString()
			}.Uri;
		}

		private void _DisplayDeepLinkScreen(Uri uri, StringProcessor.URLType validURL, NameValueCollection2 viewParameters, UnityAction<ControllerViewID> onComplete)
		{
			UnityAction onHideViewDisplayed = _FindCallbackHideView(viewParameters);
			if (validURL == StringProcessor.URLType.WelsaRix)
			{
				// onComplete can receive ControllerViewID.None when no view matches the URI. It is
				// called without a null check, so it must be non-null.
				ControllerViewID obj = _FindDeepLinkView(uri, viewParameters, onHideViewDisplayed);
				onComplete(obj);
				return;
			}
			GenericWebViewPopUp controller = UIManager.Instance.GetController<GenericWebViewPopUp>(ControllerViewID.GenericWebView);
			controller.SetupUrl(uri.OriginalString);
			controller.ShowFromDeeplink(null, onHideViewDisplayed);
			UIManager.Instance.ShowView(controller, null);
			onComplete(ControllerViewID.GenericWebView);
		}

		private UnityAction _FindCallbackHideView(NameValueCollection2 viewParameters)
		{
			string text = string.Empty;
			if (viewParameters != null)
			{
				text = viewParameters.Get("displayNextPopup");
			}
			// Only the exact lowercase value "true" chains the dynamic popup check after the view
			// is hidden.
			if (!string.IsNullOrEmpty(text) && text.Equals("true"))
			{
				return DynamicPopUpManager.Instance.CheckDynPopupToDisplay;
			}
			return null;
		}

		private ControllerViewID _FindDeepLinkView(Uri uri, NameValueCollection2 viewParameters, UnityAction onHideViewDisplayed)
		{
			ControllerViewID controllerViewID = UIManager.Instance.FindControllerViewFromUri(uri);
			if (controllerViewID == ControllerViewID.None)
			{
				return ControllerViewID.None;
			}
			UIManager.Instance.GetController(controllerViewID).ShowFromDeeplink(viewParameters, onHideViewDisplayed);
			AudioManagerScript.Instance.Play(SoundIDEnum.Snap, 1f);
			return controllerViewID;
		}
	}
}
