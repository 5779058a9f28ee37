// Plain stand-in for the HTTP plug-in's (third-party BestHTTP) authentication kinds, not its code:
// the values that the project's own Credentials (src/BestHTTP/Authentication) names.
namespace BestHTTP.Authentication
{
    public enum AuthenticationTypes
    {
        /// <summary>Not said: the stand-in sends the user name and password as Basic.</summary>
        Unknown,
        Basic
    }
}
