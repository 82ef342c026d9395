/*
 * The script module "transport": the IBTP client set up from the connection settings with its GSL
 * context, the service list, requests with their parameters and data, the response's code, data and
 * message, and the online state of the network manager.
 */
using System;
using System.Collections;
using Garrevik.Handy.Lisp;
using Garrevik.Handy.Net;
using Garrevik.Handy.Service;
using Garrevik.Handy.Util;
using Garrevik.Handy.Util.Xml;

namespace Garrevik.Handy.Wrappers
{
	/// <summary>
	/// Exposes the IBTP client and the network manager's online flag to scripts. Each registered
	/// name maps to a TransportAccessor whose code selects the operation in evaluate. init-client
	/// builds the client from the connection settings. add-services and request then call the
	/// parameterless getInstance, so they act on the client that call returns. The Response objects
	/// returned by request are what the response-* functions take apart.
	/// </summary>
	public class TransportModule : Module
	{
		public TransportModule() : base("transport")
		{
			addValue("init-client@1", new TransportAccessor(TransportAccessor.INIT_CLIENT));
			addValue("add-services@1", new TransportAccessor(TransportAccessor.ADD_SERVICES));
			addValue("request@2", new TransportAccessor(TransportAccessor.REQUEST));
			// The same REQUEST code serves two and three arguments. When the third is absent, the
			// request is built with null data.
			addValue("request@3", new TransportAccessor(TransportAccessor.REQUEST));
			addValue("response-code@1", new TransportAccessor(TransportAccessor.RESPONSE_CODE));
			addValue("response-data@1", new TransportAccessor(TransportAccessor.RESPONSE_DATA));
			addValue("response-message@1", new TransportAccessor(TransportAccessor.RESPONSE_MESSAGE));
			addValue("is-online@0", new TransportAccessor(TransportAccessor.IS_ONLINE));
			addValue("set-online@1", new TransportAccessor(TransportAccessor.SET_ONLINE));
		}
	}

	public class TransportAccessor : Accessor
	{
		public const int INIT_CLIENT = 1;
		public const int ADD_SERVICES = 2;
		public const int REQUEST = 3;
		public const int RESPONSE_CODE = 4;
		public const int RESPONSE_DATA = 5;
		public const int RESPONSE_MESSAGE = 6;
		public const int IS_ONLINE = 7;
		public const int SET_ONLINE = 8;

		private readonly int fn;

		public TransportAccessor(int fn)
		{
			this.fn = fn;
		}

		public override object evaluate(Interpreter interp, ArrayList sexp, EvalContext context)
		{
			switch (fn)
			{
				case INIT_CLIENT:
				{
					// (init-client root): the server, proxy and GSL key from the connection settings
					ConnectionProperties cp = ConnectionProperties.Instance;
					// The script's root argument goes between the server address and the proxy
					// settings. Every other value is read from the connection settings by property
					// name.
					IBTPClient client = IBTPClient.getInstance(cp.getProperty("host"), cp.getProperty("port"), (string) sexp[0],
						cp.getProperty("proxyHost"), cp.getProperty("proxyPort"), cp.getProperty("proxyLogin"), cp.getProperty("proxyPass"));
					// The RSA modulus and public exponent are kept as hex text in the settings and
					// turned into bytes before the GSL context is set up. This runs again on every
					// init-client call.
					client.initGslContext(Utils.hexToBytes(cp.getProperty("RSAModulus")), Utils.hexToBytes(cp.getProperty("RSAPublicExponent")));
					return client;
				}
				case ADD_SERVICES:
					IBTPClient.getInstance().addServices((XMLElement) sexp[0]);
					return null;
				case REQUEST:
					return IBTPClient.getInstance().doRequest(new Request((string) sexp[0], (Hashtable) sexp[1],
						sexp.Count > 2 ? sexp[2] : null));
				case RESPONSE_CODE:
					// Each response-* function casts its argument to Response, so passing anything
					// else throws InvalidCastException.
					return ((Response) sexp[0]).getResponseCode();
				case RESPONSE_DATA:
					return ((Response) sexp[0]).getData();
				case RESPONSE_MESSAGE:
					return ((Response) sexp[0]).getWarnMsg();
				case IS_ONLINE:
					return NetworkManager.getInstance().IsConnected;
				case SET_ONLINE:
					// The argument is cast to bool, so set-online needs a boolean value.
					NetworkManager.getInstance().IsConnected = (bool) sexp[0];
					return null;
			}
			return null;
		}
	}
}
