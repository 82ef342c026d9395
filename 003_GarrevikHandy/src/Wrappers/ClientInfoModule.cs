/*
 * The script module "client-info": the client profile.
 */
using System.Collections;
using Garrevik.Handy.Core;
using Garrevik.Handy.Lisp;
using Garrevik.Handy.Util.Xml;

namespace Garrevik.Handy.Wrappers
{
	/// <summary>
	/// The number after "@" in each name matches how many arguments that function's case reads from
	/// sexp.
	/// </summary>
	public class ClientInfoModule : Module
	{
		public ClientInfoModule() : base("client-info")
		{
			addValue("set-profile@1", new ClientInfoAccessor(ClientInfoAccessor.SET_PROFILE));
			addValue("get-field@1", new ClientInfoAccessor(ClientInfoAccessor.GET_FIELD));
			addValue("get-banks@0", new ClientInfoAccessor(ClientInfoAccessor.GET_BANKS));
			addValue("get-accounts@2", new ClientInfoAccessor(ClientInfoAccessor.GET_ACCOUNTS));
			addValue("get-account-numbers@2", new ClientInfoAccessor(ClientInfoAccessor.GET_ACCOUNT_NUMBERS));
			addValue("get-cards@1", new ClientInfoAccessor(ClientInfoAccessor.GET_CARDS));
			addValue("check-rights@1", new ClientInfoAccessor(ClientInfoAccessor.CHECK_RIGHTS));
		}
	}

	public class ClientInfoAccessor : Accessor
	{
		public const int SET_PROFILE = 1;
		public const int GET_FIELD = 2;
		public const int GET_BANKS = 3;
		public const int GET_ACCOUNTS = 4;
		public const int GET_ACCOUNT_NUMBERS = 5;
		public const int GET_CARDS = 6;
		public const int CHECK_RIGHTS = 7;

		/// <summary>The profile of the client logged in, as the bank sent it.</summary>
		private static ClientInfo profile;

		private readonly int fn;

		public ClientInfoAccessor(int fn)
		{
			this.fn = fn;
		}

		/// <summary>
		/// Every accessor reads the one static profile, so set-profile has to run before any other
		/// function here; otherwise the call on a null profile throws NullReferenceException.
		/// </summary>
		public override object evaluate(Interpreter interp, ArrayList sexp, EvalContext context)
		{
			switch (fn)
			{
				case SET_PROFILE:
					// The assignment's value, the new profile, is what set-profile returns to the
					// script.
					return profile = new ClientInfo((XMLElement) sexp[0]);
				case GET_FIELD:
					return profile.getField((string) sexp[0]);
				case GET_BANKS:
					return profile.getBanksInfo();
				case GET_ACCOUNTS:
					// (get-accounts bic filter): NUM, TYPE, CODE_CUR, REMAINDER of the bank's accounts the filter lets through
					return profile.getAccountsInfo((string) sexp[0], "BIC", (string) sexp[1]);
				case GET_ACCOUNT_NUMBERS:
					// Takes the same two arguments as get-accounts, the first matched against the
					// "BIC" field.
					return profile.getAccountsVector((string) sexp[0], "BIC", (string) sexp[1]);
				case GET_CARDS:
					return profile.getCards((string) sexp[0]);
				case CHECK_RIGHTS:
					return profile.CheckRights((string) sexp[0]);
			}
			// Reached only for a function code with no case above.
			return null;
		}
	}
}
