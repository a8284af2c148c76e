/*
 * Maps numeric web API codes to request paths, and error strings from responses to numeric error
 * codes. BTYPE wraps an int in the base API type: its ToString prefers the base's text and falls
 * back to a fixed path per code. The nested ERROR struct parses a response's error text back into
 * a code.
 */
using GeneralExtension = sdk.GeneralExtension;

using API = Web.API;

namespace solnevo
{
	public class BTYPE: API
	{
		// urls  
		public const int BEGIN				= 0;
		public const int GET_APP_VERSION	= BEGIN;
		public const int GET_PUBLIC_KEY		= 1;
		public const int LOG_SEND			= 2;
		public const int COUNT				= 2;

		public BTYPE(int value) : base(value){}
		public static BTYPE create(int value) { return new BTYPE(value);}
		public override string ToString()
		{
			string api = base.ToString();
			// The built-in path is used only when the base gives no text, so code 2 with empty
			// base text yields "log/send"; an unknown code keeps whatever the base returned.
			if(GeneralExtension.isNullOrEmpty(api))
			{
				switch(_value)
				{
				case GET_APP_VERSION:	api = "version";		break;
				case GET_PUBLIC_KEY:	api = "getAuthKey";	break;
				case LOG_SEND:			api = "log/send";			break;
				};
			}
			return api;
		}


		// operator
		public static implicit operator int(BTYPE api) {return api._value;}
		public static implicit operator BTYPE(int code) {return new BTYPE(code);}

		// struct ERROR
		public struct ERROR
		{
			// errors
			public const int INVALID				= 0;
			public const int REFRESH_INVALID		= INVALID + 1;

			// constructors
			public ERROR(int value)
			{
				_value = value;
			}
			public static ERROR create() { return new ERROR(INVALID); }
			public static ERROR fromString(string content)
			{
				// Starts as INVALID (0) and changes only on an exact match with "refresh invalid",
				// so any other text, such as "expired", stays INVALID and Valid reports false.
				var error = create();
				if (content == new ERROR(REFRESH_INVALID).ToString())
					error._value = REFRESH_INVALID;
				return error;
			}


			// inquiries
			public bool Valid => _value > INVALID;


			// operator
			public static implicit operator int(ERROR param) { return param._value; }
			public static implicit operator BTYPE.ERROR(int value) { return new BTYPE.ERROR(value); }
			public static implicit operator BTYPE.ERROR(string content) { return fromString(content); }


			// to string
			public override string ToString()
			{
				string res = "invalid";
				switch(_value)
				{
				case REFRESH_INVALID:		res = "refresh invalid";		break;
				};
				return res;
			}

			// members
			int _value;
		}
	}
}
