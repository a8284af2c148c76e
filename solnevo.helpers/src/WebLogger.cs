using System;
using System.Collections.Generic;

namespace solnevo
{
	/// <summary>
	/// Sends the audit logs to a web service through its client. The last logger created of each kind
	/// is the one get(WEB_LOG_SERVICE_OP) returns.
	/// </summary>
	public abstract class WebLogger
	{
		protected WebClient _client;
		protected Action _fnOnSendFailure;
		protected Action _fnOnDone;

		// constructor
		public WebLogger(string url = null, Action onDone = null)
		{
			_fnOnDone = onDone;
			lock (_loggers)
				_loggers[GetType()] = this;
		}

		// operations
		public virtual WebLogger setSerialNumber(string serial)
		{
			return this;
		}
		public virtual WebLogger setAccessToken(string token)
		{
			return this;
		}
		public virtual bool fetchPublicKey()
		{
			return false;
		}
		public virtual bool fetchAppVersion(string version)
		{
			return false;
		}
		public virtual bool send(Json log)
		{
			return false;
		}

		// called when a log could not be sent
		public Action FnOnSendFailure
		{
			get => _fnOnSendFailure;
			set => _fnOnSendFailure = value;
		}

		public static WebLogger get(WEB_LOG_SERVICE_OP op)
		{
			WebLogger logger = null;
			Type type = (int)op == WEB_LOG_SERVICE_OP.MIVENIX ? typeof(MIVENIXWebLogger) : (int)op == WEB_LOG_SERVICE_OP.BTYPE ? typeof(BTypeWebLogger) : null;
			if (type != null)
			{
				lock (_loggers)
					_loggers.TryGetValue(type, out logger);
			}
			return logger;
		}

		private static readonly Dictionary<Type, WebLogger> _loggers = new Dictionary<Type, WebLogger>();
	}

	/// <summary>
	/// A logger whose client is a TClient built on the url.
	/// </summary>
	public class WebLogger<TClient> : WebLogger where TClient : WebClient
	{
		public WebLogger(string url = null, Action onDone = null) : base(url, onDone)
		{
			_client = (TClient)Activator.CreateInstance(typeof(TClient), new object[] { url });
		}
	}
}
