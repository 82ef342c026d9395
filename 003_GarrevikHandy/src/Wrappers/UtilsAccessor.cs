/*
 * Exposes helper functions to a Lisp interpreter. UtilsModule and XmlModule register names with an
 * @arity suffix, and each name is bound to an accessor instance that holds an integer function
 * code. When the interpreter calls one, the accessor's evaluate switches on that code, casts the
 * positional arguments in sexp, and returns a result; most numeric results are decimal. The
 * utility functions cover property files, embedded Lisp resources, entity loading, string
 * operations, number formatting and parsing, verbal currency sums and an account control-digit
 * check. The XML functions read an embedded resource into an XMLElement and query it.
 */
using Garrevik.Handy.Document;
using Garrevik.Handy.Entity;
using Garrevik.Handy.Lisp;
using Garrevik.Handy.Resources;
using Garrevik.Handy.Text;
using Garrevik.Handy.Util;
using Garrevik.Handy.Util.Xml;

using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Garrevik.Handy.Wrappers
{
	/// <summary>
	/// There is one instance per registered name, and the fn code given at construction fixes which
	/// branch of evaluate it runs for its whole life.
	/// </summary>
	class UtilsAccessor : Accessor
	{
		/// <summary>
		/// Letters that checkAccount accepts at index 5 of a client account; a letter's index here,
		/// taken modulo 10, becomes the digit used in the sum, so the first letter (index 0) gives
		/// 0 and the letter at index 10 also gives 0.
		/// </summary>
		private const string ADMISSIBLE_SYMBOLS = "ABCEHKMPTXАВСЕНКМРТХ";


		public UtilsAccessor(int fn)
		{
			this.fn = fn;
		}
		
		/// <summary>
		/// Arguments arrive positionally in sexp and are cast straight to the expected type, so a
		/// wrong type raises InvalidCastException rather than returning null.
		/// </summary>
		public override Object evaluate(Interpreter interp, ArrayList sexp, EvalContext context)
		{
			switch (fn)
			{
				case LOAD_PROPERTIES_FROM_FILE:
					// A missing or unreadable file is logged at debug level and yields null
					// instead of an error; exceptions that are not IOException still propagate.
					try
					{
						string filename = (string) sexp[0];
						using (FileStream input = new FileStream(filename, FileMode.Open))
						{
							return Properties.Load(input);
						}
					}
					catch (IOException exception)
					{
						Logger.Debug(exception.Message);
					}
					return null;
				case LOAD_PROPERTIES_FROM_STR:
				    String source = (String) sexp[0];
				    // The string is turned into bytes with Utils.GetBytes, so the same
				    // Properties.Load stream parser serves both file and string input.
				    MemoryStream stream = new MemoryStream(Utils.GetBytes(source));
				    return Properties.Load(stream);
				case GET_PROGRAM_DIR:
                    // Takes the calling assembly's CodeBase URI, converts it to a local file path
                    // and returns that path's directory.
                    return Path.GetDirectoryName(new Uri(Assembly.GetCallingAssembly().GetName().CodeBase).LocalPath);
				case LOAD_LISP:
					{
						string moduleName = (string) sexp[0];
						// Modules are embedded resources named lisp.<module>.lisp and are decoded
						// with code page 1251; for module forms the resource is lisp.forms.lisp,
						// registered with the interpreter as forms.lisp.
						string resourceName = "lisp."+moduleName+".lisp";
						using (StreamReader reader =
							new StreamReader(ResourceLoader.load(resourceName),
							Encoding.GetEncoding(1251)))
						{
							interp.loadLibrary(moduleName+".lisp", reader);
						}
					}
					// After loading, this break leads to the null return at the end of evaluate.
					break;
				case LOAD_ENTITY:
					return EntityLoader.LoadEntity((string) sexp[0], (string) sexp[1], (string) sexp[2]);
				case LOAD_SERVER_ENTITY:
					string serviceName = (string) sexp[0];
				    string settingsPath = null;
				    // get-server-entity is registered with one and with two arguments; with one
				    // argument, settingsPath stays null.
				    if (sexp.Count > 1)
				        settingsPath = (string) sexp[1];
					return EntityLoader.LoadServerEntity(serviceName, settingsPath);
				case LOAD_STRUCT_REF:
					{
						string directory = (string) sexp[0];
						string name = (string) sexp[1];
						// Handler scripts are named struct_ref.<directory>.<name>.handler.lisp, so
						// directory doc and name pay give struct_ref.doc.pay.handler.lisp, loaded
						// as pay.lisp.
						string resourceName = "struct_ref."+directory+"."+name+".handler.lisp";
						using (StreamReader reader =
							new StreamReader(ResourceLoader.load(resourceName),
							Encoding.GetEncoding(1251)))
						{
							interp.loadLibrary(name+".lisp", reader);
						}
					}
					break;
				case TRIM:
					// Trim with no arguments removes leading and trailing white space.
					return ((string) sexp[0]).Trim();
				case LENGTH:
				    // Accepts a string or a list and returns its length as decimal, the numeric
				    // type the other functions here expect; any other type throws
				    // RunTimeException.
				    Object argument = sexp[0];
                    if (argument is string)
                        return new decimal(((string) argument).Length);
                    if (argument is ArrayList)
                        return new decimal(((ArrayList) argument).Count);
				    throw new RunTimeException ("Incorrect type of argument: "+argument.GetType().FullName);
				case CHECK_ACCOUNT:
					string bic = (string) sexp[0];
					string bankAccount = (string) sexp[1];
					string clientAccount = (string) sexp[2];
					return checkAccount(bic, bankAccount, clientAccount);
				case FORMAT:
					// A fresh format is built on each call: with 2 as the first argument and
					// 1234.5 as the second, the n format gives 1234.50, with no group separators.
					NumberFormatInfo formatInfo = new NumberFormatInfo();
					// группы цифр не разделяются
					formatInfo.NumberGroupSeparator = "";
					// дробная часть отделяется точкой
					formatInfo.NumberDecimalSeparator = ".";
					// количество цифр в дробной части
					formatInfo.NumberDecimalDigits =
						Convert.ToInt32(sexp[0]);
					decimal value = (decimal) sexp[1];
					return value.ToString("n", formatInfo);
				case PARSE_NUMBER:
					string numberText = (string) sexp[0];
					// Uses the shared numberFormatInfo, so '.' is the decimal separator whatever
					// the machine culture; "12.5" gives 12.5.
					return Convert.ToDecimal(numberText, numberFormatInfo);
				case SAVE_PROPERTIES_TO_FILE:
					{
						// Expects a Hashtable as the first argument and the target path as the
						// second.
						Hashtable properties = (Hashtable) sexp[0];
						string filename = (string) sexp[1];
						// FileMode.Create creates the file or overwrites an existing one.
						using (FileStream output = new FileStream(filename, FileMode.Create))
						{
							Properties.Save(properties, output);
							output.Close();
						}
					}
					return null;
				case SUBSTRING:
					{
						string text = (string) sexp[0];
						// Indices arrive as decimals and are converted to int.
						int from = decimal.ToInt32((decimal) sexp[1]);
                        if (sexp.Count == 2)
						{
							return text.Substring(from);
						}
						else if (sexp.Count == 3)
						{
							// The third argument is an exclusive end index, so the length is to -
							// from; ("hello", 1, 3) gives "el".
							int to = decimal.ToInt32((decimal) sexp[2]);
							return text.Substring(from, to - from);
						}
					}
					// Any other argument count reaches this break and returns null.
					break;
				case COMPARE_TO:
					{
						string one = (string) sexp[0];
						string other = (string) sexp[1];
						// Returns an int, not a decimal, from string.CompareTo, which compares by
						// the current culture.
						return one.CompareTo(other);
					}
				case RUR_SUM_TO_VERBAL:
				case UAH_SUM_TO_VERBAL:
					{
						// Expects the sum as text, with an optional '.' before the subunits.
						string text = (string) sexp[0];

						// For "1234.56", the part after the dot, 56, is rendered in the feminine
						// form followed by a kopeck word chosen by getCase 0, 1 or 2, and the text
						// is cut to 1234 for the main part.
						int subunitsPosition = text.IndexOf(".");
						StringBuilder subunitsText = new StringBuilder();
						if (subunitsPosition != -1)
						{
							string subunits = text.Substring(subunitsPosition + 1);
							text = text.Substring(0, subunitsPosition);
							VerbalNumber verbalNumber = new VerbalNumber(subunits);
							subunitsText.Append(verbalNumber.ToString(VerbalNumber.FEMALE_SORT));
							switch (verbalNumber.getCase())
							{
								case 0:
									subunitsText.Append("копейка");
									break;
								case 1:
									subunitsText.Append("копеек");
									break;
								case 2:
									subunitsText.Append("копейки");
									break;
								default:
									throw new Exception("incorrect case:" + verbalNumber.getCase());
							}
						}

					    StringBuilder result = new StringBuilder();
						VerbalNumber number = new VerbalNumber(text);
						// Main units use the masculine or feminine form from getNumberSort, and
						// getCurrencyName appends the matching word with a trailing space; the
						// subunit text, if any, comes last.
						result.Append(number.ToString(getNumberSort(fn)));
						result.Append(getCurrencyName(fn, number.getCase()));
						result.Append(subunitsText.ToString());

						// Trims the outer spaces and upper-cases only the first character.
						string sum = result.ToString().Trim();
						sum = sum.Substring(0, 1).ToUpper() + sum.Substring(1);
						return sum;
					}
				case INDEX_OF:
					{
						string text = (string) sexp[0];
						string needle = (string) sexp[1];
						if (sexp.Count == 2)
						{
							// A needle that is not found gives -1, converted to decimal like any
							// other position.
							return new decimal(text.IndexOf(needle));
						}
						else
						{
							// The optional third argument is the index where the forward search
							// starts.
							decimal from = (decimal) sexp[2];
							return new decimal(text.IndexOf(needle, decimal.ToInt32(from)));
						}
					}
				case LAST_INDEX_OF:
					{
						string text = (string) sexp[0];
						string needle = (string) sexp[1];
						if (sexp.Count == 2)
						{
							return new decimal(text.LastIndexOf(needle));
						}
						else
						{
							// For LastIndexOf, the third argument is the index where the backward
							// search begins.
							decimal from = (decimal) sexp[2];
							return new decimal(text.LastIndexOf(needle, decimal.ToInt32(from)));
						}
					}
				case YESTERDAY:
					{
						// Uses the local clock and the dd.MM.yyyy pattern, so a call on the first
						// of a month returns the last day of the previous month.
						DateTime now = DateTime.Now;
						return now.AddDays(-1).ToString("dd.MM.yyyy");
					}
				case CONS:
					// Flattens one level: each argument that is a list contributes its items and
					// any other value is added as one item, so (1 2) and 3 give (1 2 3), and 1 and
					// 2 give (1 2). A new list is always returned.
					Object item1 = sexp[0];
					Object item2 = sexp[1];
					ArrayList items = new ArrayList();
					if (item1 is ArrayList)
					{
						ArrayList list = (ArrayList) item1;
						foreach (object o in list)
						{
							items.Add(o);
						}
					}
					else
					{
						items.Add(item1);
					}
					if (item2 is ArrayList)
					{
						ArrayList list = (ArrayList) item2;
						foreach (object o in list)
						{
							items.Add(o);
						}
					}
					else
					{
						items.Add(item2);
					}
					return items;
				case GET_CLIENT_PROPERTY:
					string propertyKey = (string) sexp[0];
					// Reads from the shared ClientProperties singleton.
					return ClientProperties.Instance.getProperty(propertyKey);
				case SET_CLIENT_PROPERTY:
					string propKey = (string) sexp[0];
					string propValue = (string) sexp[1];
					// Only updates the singleton and echoes the value back; store is called by
					// save-client-properties.
					ClientProperties.Instance.setProperty(propKey, propValue);
					return propValue;
				case SAVE_CLIENT_PROPERTIES:
					ClientProperties.Instance.store();
					return null;
				case TO_STRING:
					return sexp[0].ToString();
				case GET_REGISTRY_VALUE:
					// Both arguments are converted with ToString, so non-string values are
					// accepted.
					return Utils.getRegistryValue(sexp[0].ToString(), sexp[1].ToString());
				case STRING_REPLACE:
					string s = sexp[0].ToString();
					string oldValue = sexp[1].ToString();
					string newValue = sexp[2].ToString();
					return s.Replace(oldValue, newValue);
				case STRING_NORMALIZE:
					return normalize(sexp[0].ToString());
				case TO_UPPER_CASE:
					return sexp[0].ToString().ToUpper();
				case TO_LOWER_CASE:
					return sexp[0].ToString().ToLower();
				case SIZE:
					ArrayList array = (ArrayList) sexp[0];
					// Unlike length, size accepts only a list and casts to it directly.
					return Convert.ToDecimal(array.Count);
				case SPLIT:
					{
						string str = (string) sexp[0];
						string separatorString = (string) sexp[1];
						// Each character of the separator string is its own separator, and empty
						// pieces are kept: "a,,b;c" with ",;" gives a, an empty string, b and c.
						string[] values = str.Split(separatorString.ToCharArray());
						ArrayList arrayList = new ArrayList();
						for (int i = 0; i < values.Length; i++)
						{
							arrayList.Add(values[i]);
						}
						return arrayList;
					}
				case STARTS_WITH:
					{
						string s1 = (string) sexp[0];
						string beginStr = (string) sexp[1];
						return s1.StartsWith(beginStr);
					}
				case ENDS_WITH:
					{
						string s1 = (string) sexp[0];
						string endStr = (string) sexp[1];
						return s1.EndsWith(endStr);
					}
				case MATCHES:
					{
						string s1 = (string) sexp[0];
						string pattern = (String) sexp[1];
						// Regex.IsMatch finds the pattern anywhere in the string unless the
						// pattern anchors itself.
						return Regex.IsMatch(s1, pattern);
					}
				case CONTAINS:
				{
					string s1 = (string) sexp[0];
					string s2 = (string) sexp[1];
					// Null on either side counts as not contained rather than as an error.
					if (s1 == null || s2 == null)
						return false;
					// The second argument is a ';'-separated list; an entry matches when, trimmed,
					// it equals s1 exactly, so "b" is found in "a; b ;c" but not in "a;bc".
					string[] data = s2.Split(';');
					for (int i=0; i<data.Length; i++)
					{
						if (s1 == data[i].Trim ())
							return true;
					}
					return false;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Validates the control digit of a 20-character client account against a 9-character bic;
		/// bankAccount must be empty or 20 characters long, and any failed check, including a
		/// non-digit in the weighted text, returns false.
		/// </summary>
		private bool checkAccount(string bic, string bankAccount, string clientAccount)
		{
			if (bic == null || bic.Length != 9)
			{
				return false;
			}
			if (bankAccount == null || bankAccount.Length != 0 && bankAccount.Length != 20)
			{
				return false;
			}
			if (clientAccount == null || clientAccount.Length == 0)
			{
				return false;
			}
			if (clientAccount.Length != 20)
			{
				return false;
			}

			// The character at index 8 holds the control digit, which must be 0 to 9.
			int controlDigit = clientAccount[8] - '0';
			if (controlDigit < 0 || controlDigit > 9)
			{
				return false;
			}

			
			string addition = null;
			// An empty bank account, or one equal to the client account, takes '0' plus bic
			// characters 4 and 5 as the three-character prefix; otherwise the last three bic
			// characters, 6 to 8, are used.
			if (bankAccount.Length == 0 || bankAccount == clientAccount)
			{
				addition = "0" + bic.Substring(4, 2);
			}
			else
			{
				addition = bic.Substring(6, 3);
			}
			
			// In this working copy the control digit is zeroed, so it does not count in its own
			// sum.
			StringBuilder digits = new StringBuilder(clientAccount);
			digits[8] = '0';
			// A letter from ADMISSIBLE_SYMBOLS at index 5 is replaced by its index modulo 10; any
			// other character is left as it is and must already be a digit.
			char letter = Char.ToUpper(digits[5]);
			int index = ADMISSIBLE_SYMBOLS.IndexOf(letter);
			if (index != -1)
			{
				digits[5] = (char) ('0' + index%10);
			}

			// The prefix plus the account gives 23 characters, one for each WEIGHT entry.
			digits.Insert(0, addition);
			string text = digits.ToString();
			int result = 0;
			for (int i = 0; i < WEIGHT.Length; i++)
			{
				int digit = text[i] - '0';
				if (digit < 0 || digit > 9)
				{
					return false;
				}

				// Each term keeps only the last digit of the product: digit 9 with weight 7 adds
				// 63 % 10 = 3.
				result += (digit * WEIGHT[i] % 10);
			}

			// The sum's last digit is multiplied by 3 and reduced again: a sum of 47 gives 7, then
			// 21 % 10 = 1, which must equal the control digit.
			result = result % 10;
			result = result * 3 % 10;

			if (result != controlDigit)
			{
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// Returns the currency word, with a trailing space, for the case index from
		/// VerbalNumber.getCase. The currency is picked from the fn field, and every code other
		/// than UAH_SUM_TO_VERBAL gets the rouble forms. Cases outside 0 to 2 throw.
		/// </summary>
		private string getCurrencyName(int function, int currencyCase)
		{
			switch (fn)
			{
				default:
					switch (currencyCase)
					{
						case 0:
							return "рубль ";
						case 1:
							return "рублей ";
						case 2:
							return "рубля ";
						default:
							throw new Exception("incorrect case:" + currencyCase);
					}
				case UAH_SUM_TO_VERBAL:
					{
						switch (currencyCase)
						{
							case 0:
								return "гривна ";
							case 1:
								return "гривен ";
							case 2:
								return "гривны ";
							default:
								throw new Exception("incorrect case:" + currencyCase);
						}
					}
			}
		}
		/// <summary>
		/// Chooses the grammatical form for the main units from the fn field: masculine for roubles
		/// and for the fallback, feminine for hryvnias.
		/// </summary>
		private int getNumberSort(int function)
		{
			if (fn == RUR_SUM_TO_VERBAL)
			{
				return VerbalNumber.MALE_SORT;
			}
			else if (fn == UAH_SUM_TO_VERBAL)
			{
				return VerbalNumber.FEMALE_SORT;
			}
			return VerbalNumber.MALE_SORT;
		}
		
		/// <summary>
		/// Escapes &lt;, &gt;, &amp; and " as XML entities; null gives an empty string.
		/// </summary>
		private string normalize(string s)
		{
			StringBuilder sb = new StringBuilder();
			int ln = s == null ? 0 : s.Length;
			for (int i=0; i<ln; i++)
			{
				char c = s.ToCharArray()[i];
				switch (c)
				{
					// These cases only break out of the switch, so the character still reaches the
					// Append below unchanged; the escaped cases use continue to skip it.
					case '\n':
					case '\r':
					case '=':
						break;
					case '<':
						sb.Append("&lt;");
						continue;
					case '>':
						sb.Append("&gt;");
						continue;
					case '&':
						sb.Append("&amp;");
						continue;
					case '"':
						sb.Append("&quot;");
						continue;
				}
				sb.Append(c);
			}
			return sb.ToString();
		}
		
		/// <summary>
		/// Function codes dispatched in evaluate; each registered accessor holds one, so the values
		/// must stay distinct.
		/// </summary>
		public const int LOAD_PROPERTIES_FROM_FILE = 0;
		public const int GET_PROGRAM_DIR = 1;
		public const int LOAD_LISP = 2;
		public const int TRIM = 3;
		public const int LENGTH = 4;
		public const int CHECK_ACCOUNT = 5;
		public const int FORMAT = 6;
		public const int PARSE_NUMBER = 7;
		public const int LOAD_PROPERTIES_FROM_STR = 8;
		public const int SAVE_PROPERTIES_TO_FILE	= 9;
		public const int SUBSTRING = 10;
		public const int RUR_SUM_TO_VERBAL	= 11;
		public const int INDEX_OF = 12;
		public const int COMPARE_TO = 13;
		public const int LOAD_STRUCT_REF = 14;
		public const int LOAD_ENTITY = 15;
		public const int LOAD_SERVER_ENTITY = 16;
		public const int YESTERDAY = 17;
		public const int CONS = 18;
		public const int UAH_SUM_TO_VERBAL	= 19;
		public const int GET_CLIENT_PROPERTY = 21;
		public const int SET_CLIENT_PROPERTY = 22;
		public const int SAVE_CLIENT_PROPERTIES = 23;
		public const int TO_STRING = 24;
		public const int GET_REGISTRY_VALUE = 25;
		public const int STRING_REPLACE = 26;
		public const int STRING_NORMALIZE = 27;
		public const int TO_UPPER_CASE = 28;
		public const int SIZE = 29;
		public const int SPLIT = 30;
		public const int LAST_INDEX_OF = 31;
		public const int STARTS_WITH = 32;
		public const int ENDS_WITH = 33;
		public const int MATCHES = 34;
		public const int TO_LOWER_CASE = 35;
	    public const int CONTAINS = 36;
		
		private readonly int fn;
		
		/// <summary>
		/// The weights repeat 7, 1, 3 over the 23 characters of prefix plus account.
		/// </summary>
		private static int[] WEIGHT = {7, 1, 3, 7, 1, 3, 7, 1, 3, 7, 1, 3, 7, 1, 3,
                                      7, 1, 3, 7, 1, 3, 7, 1};
		
		/// <summary>
		/// Used by parse-number; its only change from the default is the '.' decimal separator, set
		/// in the static constructor before first use.
		/// </summary>
		private static readonly NumberFormatInfo numberFormatInfo = new NumberFormatInfo();
		static UtilsAccessor()
		{
			numberFormatInfo.NumberDecimalSeparator = ".";
		}
	}
	
	/// <summary>
	/// Registers the utils module. Each name carries its arity after @, and a function with
	/// optional arguments, such as substring, is registered once per arity with the same code.
	/// </summary>
	public class UtilsModule : Garrevik.Handy.Lisp.Module
	{
		public UtilsModule() : base("utils")
		{
			addValue("load-properties@1", new UtilsAccessor(UtilsAccessor.LOAD_PROPERTIES_FROM_FILE));
            addValue("load-properties-str@1", new UtilsAccessor(UtilsAccessor.LOAD_PROPERTIES_FROM_STR));
            addValue("get-program-dir@0", new UtilsAccessor(UtilsAccessor.GET_PROGRAM_DIR));
			addValue("load-module@1", new UtilsAccessor(UtilsAccessor.LOAD_LISP));
			addValue("load-entity@3", new UtilsAccessor(UtilsAccessor.LOAD_ENTITY));
			addValue("get-server-entity@1", new UtilsAccessor(UtilsAccessor.LOAD_SERVER_ENTITY));
			addValue("get-server-entity@2", new UtilsAccessor(UtilsAccessor.LOAD_SERVER_ENTITY));
			addValue("load-struct-ref@2", new UtilsAccessor(UtilsAccessor.LOAD_STRUCT_REF));
			addValue("trim@1", new UtilsAccessor(UtilsAccessor.TRIM));
			addValue("length@1", new UtilsAccessor(UtilsAccessor.LENGTH));
			addValue("check-account@3", new UtilsAccessor(UtilsAccessor.CHECK_ACCOUNT));
			addValue("format@2", new UtilsAccessor(UtilsAccessor.FORMAT));
			addValue("parse-number@1", new UtilsAccessor(UtilsAccessor.PARSE_NUMBER));
			// make-NUMBER is another name for parse-number.
			addValue("make-NUMBER@1", new UtilsAccessor(UtilsAccessor.PARSE_NUMBER));
			addValue("save-properties@2", new UtilsAccessor(UtilsAccessor.SAVE_PROPERTIES_TO_FILE));
			addValue("substring@2", new UtilsAccessor(UtilsAccessor.SUBSTRING));
			addValue("substring@3", new UtilsAccessor(UtilsAccessor.SUBSTRING));
			addValue("rur-sum-2-verbal@1", new UtilsAccessor(UtilsAccessor.RUR_SUM_TO_VERBAL));
			addValue("uah-sum-2-verbal@1", new UtilsAccessor(UtilsAccessor.UAH_SUM_TO_VERBAL));
			addValue("index-of@2", new UtilsAccessor(UtilsAccessor.INDEX_OF));
			addValue("index-of@3", new UtilsAccessor(UtilsAccessor.INDEX_OF));
			addValue("last-index-of@2", new UtilsAccessor(UtilsAccessor.LAST_INDEX_OF));
			addValue("last-index-of@3", new UtilsAccessor(UtilsAccessor.LAST_INDEX_OF));
			addValue("string-compare-to@2", new UtilsAccessor(UtilsAccessor.COMPARE_TO));
			// The connection settings functions are served by ConnectionSettingsAccessor under
			// this same module.
			addValue("has-local-settings@0",
				new ConnectionSettingsAccessor(ConnectionSettingsAccessor.HAS_LOCAL));
			addValue("get-connection-properties@0",
				new ConnectionSettingsAccessor(ConnectionSettingsAccessor.GET_ALL));
			addValue("get-connection-property@1",
				new ConnectionSettingsAccessor(ConnectionSettingsAccessor.GET));
			addValue("set-connection-property@2",
				new ConnectionSettingsAccessor(ConnectionSettingsAccessor.SET));
			addValue("save-connection-properties@0",
				new ConnectionSettingsAccessor(ConnectionSettingsAccessor.SAVE));
			addValue("load-ibank2ru-settings@1",
				new ConnectionSettingsAccessor(ConnectionSettingsAccessor.LOAD_BANK));
			addValue("get-yesterday@0", new UtilsAccessor(UtilsAccessor.YESTERDAY));
			addValue("cons@2", new UtilsAccessor(UtilsAccessor.CONS));
			addValue("get-client-property@1", new UtilsAccessor(UtilsAccessor.GET_CLIENT_PROPERTY));
			addValue("set-client-property@2", new UtilsAccessor(UtilsAccessor.SET_CLIENT_PROPERTY));
			addValue("save-client-properties@0", new UtilsAccessor(UtilsAccessor.SAVE_CLIENT_PROPERTIES));
			addValue("to-string@1", new UtilsAccessor(UtilsAccessor.TO_STRING));
			addValue("get-registry-value@2", new UtilsAccessor(UtilsAccessor.GET_REGISTRY_VALUE));
			addValue("string-replace@3", new UtilsAccessor(UtilsAccessor.STRING_REPLACE));
			addValue("string-normalize@1", new UtilsAccessor(UtilsAccessor.STRING_NORMALIZE));
			addValue("to-upper-case@1", new UtilsAccessor(UtilsAccessor.TO_UPPER_CASE));
			addValue("to-lower-case@1", new UtilsAccessor(UtilsAccessor.TO_LOWER_CASE));
			addValue("size@1", new UtilsAccessor(UtilsAccessor.SIZE));
			addValue("split@2", new UtilsAccessor(UtilsAccessor.SPLIT));
			addValue("starts-with@2", new UtilsAccessor(UtilsAccessor.STARTS_WITH));
			addValue("ends-with@2", new UtilsAccessor(UtilsAccessor.ENDS_WITH));
			addValue("matches@2", new UtilsAccessor(UtilsAccessor.MATCHES));
		    addValue("contains@2", new UtilsAccessor(UtilsAccessor.CONTAINS));
		}

	}

	/// <summary>
	/// Registers the xml-util module, whose functions all share the nested XmlAccessor, dispatched
	/// by code.
	/// </summary>
	public class XmlModule : Garrevik.Handy.Lisp.Module
	{
	    public XmlModule()
			: base("xml-util")
		{
			addValue("load-XML@1", new XmlAccessor(XmlAccessor.LOAD_XML));
			addValue("to-xml-element@1", new XmlAccessor(XmlAccessor.TO_XML));
			addValue("get-xml-attribute@2", new XmlAccessor(XmlAccessor.GET_ATTRIBUTE));
			addValue("get-single-node@2", new XmlAccessor(XmlAccessor.GET_SINGLE_NODE));
			addValue("get-nodes@2", new XmlAccessor(XmlAccessor.GET_NODES));
			addValue("get-attributes@1", new XmlAccessor(XmlAccessor.GET_ATTRIBUTES));
			addValue("get-children@1", new XmlAccessor(XmlAccessor.GET_CHILDREN));
			addValue("get-content@1", new XmlAccessor(XmlAccessor.GET_CONTENT));
			addValue("get-name@1", new XmlAccessor(XmlAccessor.GET_NAME));
		}
		
		public class XmlAccessor : Accessor
		{
			public const int LOAD_XML = 0;
			public const int TO_XML = 1;
			public const int GET_ATTRIBUTE = 2;
			public const int GET_SINGLE_NODE = 3;
			public const int GET_NODES = 4;
			public const int GET_ATTRIBUTES = 5;
			public const int GET_CHILDREN = 6;
			public const int GET_CONTENT = 7;
			public const int GET_NAME = 8;

			private readonly int fn;
			
			public XmlAccessor(int fn)
			{
				this.fn = fn;
			}
			
			public override object evaluate(Interpreter interp, ArrayList sexp, EvalContext context)
			{
				switch (fn)
				{
					// The argument is passed to ResourceLoader.load, so it names an embedded
					// resource; it is read as code page 1251 and parsed into a new XMLElement.
					case LOAD_XML:
						{
							string filename = (string) sexp[0];
							using (StreamReader input =
								new StreamReader(ResourceLoader.load(filename),
								Encoding.GetEncoding(1251)))
							{
								XMLElement element = new XMLElement();
								element.parseFromReader(input);
								return element;
							}
						}
					case TO_XML:
					{
						Object value = sexp[0];
						// Only Content values convert; anything else throws ArgumentException
						// naming the value.
						if (value is Content)
						{
							return ((Content) value).toXMLElement();
						}
						throw new ArgumentException("Unsupported argument type:" + value);
					}
					case GET_ATTRIBUTE:
						{
							// The query functions cast their first argument to XMLElement and
							// delegate to its methods with no extra handling.
							XMLElement element = (XMLElement) sexp[0];
							string attribute = (string) sexp[1];
							return element.getStringAttribute(attribute);
						}
					case GET_SINGLE_NODE:
						{
							XMLElement element = (XMLElement) sexp[0];
							string name = (string) sexp[1];
							return element.getSingleNode(name);
						}
					case GET_NODES:
					{
						XMLElement element = (XMLElement) sexp[0];
						return element.getNodes((string) sexp[1]);
					}
					case GET_ATTRIBUTES:
					{
						XMLElement element = (XMLElement) sexp[0];
						return element.getAttributes();
					}
					case GET_CHILDREN:
					{
						XMLElement element = (XMLElement) sexp[0];
						return element.getChildren();
					}
					case GET_CONTENT:
					{
						XMLElement element = (XMLElement) sexp[0];
						return element.getContent();
					}
					case GET_NAME:
					{
						XMLElement element = (XMLElement) sexp[0];
						return element.getName();
					}
				}
				// Codes with no case here return null.
				return null;
			}

		}
	}
}
