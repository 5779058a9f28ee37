using System;
using System.Collections.Generic;
using UnityEngine;

public struct UniWebViewMessage
{
	public string rawMessage { get; private set; }
	public string scheme { get; private set; }
	public string path { get; private set; }
	public Dictionary<string, string> args { get; private set; }

	//------------------------------------------------------------
	// Splits "scheme://path?key=value&key=value" into its parts
	//------------------------------------------------------------
	public UniWebViewMessage ( string rawMessage ) : this ()
	{
		this.rawMessage = rawMessage;

		string[] schemeParts = rawMessage.Split ( new string[] { "://" }, StringSplitOptions.None );
		// Without "://" the scheme, path and args all stay null and only rawMessage is set.
		if ( schemeParts.Length >= 2 )
		{
			scheme = schemeParts[0];

			string rest = string.Empty;
			for ( int i = 1; i < schemeParts.Length; ++i )
			{
				rest += schemeParts[i];
			}

			string[] pathAndQuery = rest.Split ( '?' );
			path = pathAndQuery[0].TrimEnd ( '/' );
			args = new Dictionary<string, string> ();

			if ( pathAndQuery.Length > 1 )
			{
				foreach ( string pair in pathAndQuery[1].Split ( '&' ) )
				{
					string[] keyValue = pair.Split ( '=' );
					if ( keyValue.Length > 1 )
					{
						// A repeated key keeps its last value.
						args[keyValue[0]] = WWW.UnEscapeURL ( keyValue[1] );
					}
				}
			}
		}
		else
		{
			Debug.LogError ( "Bad url scheme. Can not be parsed to UniWebViewMessage: " + rawMessage );
		}
	}
}
