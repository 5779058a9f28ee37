/*
 * Sets the singleton on the first Init and exposes error code strings as constants; later Init
 * calls leave the first instance in place.
 */
namespace WelsaRix
{
    public class ErrorManager : Manager
    {
        private static ErrorManager s_instance = null;
        public static ErrorManager Instance
        {
            get
            {
                return s_instance;
            }
        }

        // error strings
        public const string ERR_NOT_ENOUGH_BALANCE = "ERR_NOT_ENOUGH_BALANCE";
		public const string ERR_DB_EXCEPTION = "ERR_DB_EXCEPTION";

        public override void Init()
        {
            if (s_instance != null)
            {
                return;
            }
            s_instance = this;
        }
    }
}
