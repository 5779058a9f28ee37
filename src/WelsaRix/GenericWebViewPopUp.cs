/*
 * Popup that hosts a UniWebView page for the URL given to SetupUrl. Before showing, it measures
 * the container against the screen to derive insets. _OpenLink then replaces any previous web view
 * with a fresh instance, loads the URL and shows the loading view until the load completes, which
 * reveals the close button. A "CSTSLINK" message from the page reloads the popup with another URL.
 * Hiding runs the deeplink close callback once and destroys the web view.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Localization;
using WebSocketSharp;

namespace WelsaRix {
public class GenericWebViewPopUp : ControllerView
{
	[SerializeField] private GameObject _webViewObjectParent;
	[SerializeField] private GameObject _webViewObject;
	private GameObject _tempWebviewObject;

	public GameObject 	_closeViewbutton;
	private UnityAction	_onCustomClose = null;
	
	private string _urlLink = string.Empty;
	private RectTransform _graphicContainerWebview; 
	[SerializeField]private Canvas _canvasinst;
	private int _topGradient;
	private int _leftGradient;
	
	private int _power;

	protected override void _OnInitialize()
	{
		_id = ControllerViewID.GenericWebView;
		_type = ViewType.Popup;
		
		_graphicContainerWebview = _webViewObjectParent.GetComponent<RectTransform>();
		var button = _closeViewbutton.GetComponent<Button>();
		button.onClick.AddListener(()=>
		{
			AudioManagerScript.Instance.Play( SoundIDEnum.SnapBack, 1f );
			UIManager.Instance.HideView( this, null, null );
		});
		_closeViewbutton.SetActive( false );
	}

	/// <summary>
	/// Only stores the callback, which _OnPreHide then invokes and clears. tabToOpen is not read.
	/// </summary>
	public override void ShowFromDeeplink(NameValueCollection2 tabToOpen, UnityAction onUnDisplayViews = null)
	{
		_onCustomClose = onUnDisplayViews;
	}

	protected override void _OnPreShow( ControllerView contrViewToShow )
	{
		AudioManagerScript.Instance.Play( SoundIDEnum.SwishSmall, 1f );
		var rect = RectTransformUtility.PixelAdjustRect(_graphicContainerWebview,_canvasinst);
		var width = Screen.width;
		var height = Screen.height;
		var scaler = _canvasinst.GetComponent<CanvasScaler>();
		var screenResolutionWidth = Screen.width;
		var screenResolutionHeight = Screen.height;
		var conversionFromCendToDpi = screenResolutionWidth / Screen.dpi;
		var conversionFromCendToDpiHeight = screenResolutionHeight / Screen.dpi;
		// Container size in screen pixels: the canvas-unit rect multiplied by the canvas scale
		// factor.
		var transformedwidth = rect.width* _canvasinst.scaleFactor;
		var transformedheight = rect.height* _canvasinst.scaleFactor;

		_power = RetinaDisplayAnalyzer.scaleFactor;
		// The scale factor becomes a power of two: 1 gives 1, 2 gives 2, 3 gives 4.
		_power = (int)Mathf.Pow(2, _power - 1);
		
		// With height 2000 and transformed height 1300, 700 / 1.4 is 500, and dividing by _power 2
		// gives 250.
		_topGradient = (int) ((height - transformedheight) / 1.4 / _power);
		_leftGradient = (int) ((width - transformedwidth) / 1.6 / _power);

		_OpenLink();
	}

	protected override void _OnPreHide( ControllerView contrViewToShow )
	{
		AudioManagerScript.Instance.Play( SoundIDEnum.SwishSmall, 1f );

		if ( _onCustomClose != null )
			{
				_onCustomClose();
				_onCustomClose = null;
			}

		_DestroyWebView();
		_closeViewbutton.SetActive( false );
	}

	private void _OpenLink()
	{
		// Destroying first keeps only one web view alive when the link is reopened from a message.
		_DestroyWebView();

		_tempWebviewObject = Instantiate(_webViewObject);
		_tempWebviewObject.transform.parent = _webViewObjectParent.transform;
		var webView = _tempWebviewObject.GetComponent<UniWebView>();

		// The top inset gets an extra 10% for each power step above 1. For example, 250 with
		// _power 2 becomes 275.
		webView.insets = new UniWebViewEdgeInsets(_topGradient + (int) (_topGradient*0.1*(_power-1)),_leftGradient,_topGradient,_leftGradient);
		webView.OnReceivedMessage += OnReceivedMessage;
		webView.OnLoadComplete += _OnLoadCompleted;
		webView.url = _urlLink;
		webView.Load();
		

		LoadingView loadingView = UIManager.Instance.GetController<LoadingView>( ControllerViewID.LoadingView );
		loadingView.SetUp( 2682 );
		UIManager.Instance.ShowView( loadingView );
	}

	private void OnReceivedMessage(UniWebView webView, UniWebViewMessage message)                                                      {
		Debug.Log("message.path" + message.path);
		if (message.path == "CSTSLINK")
		{
			_urlLink = AppCoreDatas.Instance.CSTS_Url;
			Debug.Log("message.path _urlLink" + _urlLink);
			_OpenLink();
		}
	}

	private void _OnLoadCompleted( UniWebView webview, bool success, string err )
	{
		// The loader is hidden and the close button shown whether or not the load succeeds.
		UIManager.Instance.HideView( ControllerViewID.LoadingView );
		_closeViewbutton.SetActive( true );
	}

	public void SetupUrl(string url)
	{
		this._urlLink = url;
	}

	/// <summary>
	/// Hides the native web view while the app is paused and shows it again on resume.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus)
	{
		if (_tempWebviewObject!=null)
		{
			var webView = _tempWebviewObject.GetComponent<UniWebView>();
			if (pauseStatus)
			{
				webView.Hide();
			}
			else
			{
				webView.Show();
			}
		}
	}

	private void _DestroyWebView()
	{
		if ( _tempWebviewObject != null )
		{
			Destroy( _tempWebviewObject );
			_tempWebviewObject = null;
		}	
	}
}
}
