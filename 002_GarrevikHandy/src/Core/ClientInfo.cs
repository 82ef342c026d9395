/*
 * Builds an in-memory profile of an authenticated client from one XML element and answers lookups
 * on it. The constructor walks the element once: its attributes and attr children become
 * upper-cased keys in a general table, each Bank child becomes a bank table with its own account
 * list, and ClientCards and ClientRights become lists of tables. Every entity ends up as a
 * Hashtable keyed by upper-cased attribute names, so later code reads keys such as NUMBER, TYPE,
 * STATE and CURRENCY. Account filters translate type and state codes into thesaurus texts, while
 * card filters compare the raw codes. Several getters return the stored lists themselves, so a
 * caller that modifies a returned list changes the profile.
 */
using System;
using Garrevik.Handy.Util.Xml;
using System.Collections;
using Garrevik.Handy.Thesaurus;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Core
{
	/**
	 * информация о клиенте, прошедшем аутентификацию.
	 * информация о клиенте обернута в класс с разбором его составляющих
	 */
	public class ClientInfo
	{
		#region Private Members
		/// <summary>
		/// General client data: root attributes and attr children under upper-cased names, plus
		/// nested tables under the mixed-case keys ContactInfo and IDCard. Hashtable keys are
		/// case-sensitive, so getField must ask for plain attributes in upper case.
		/// </summary>
		private Hashtable mainClientInfo;
		
		/// <summary>
		/// One table per Bank element, in document order; each holds its own Accounts list and BIC
		/// entries.
		/// </summary>
		private ArrayList banks=new ArrayList();
		/// <summary>
		/// Card tables from the last ClientCards element; stays empty if there is none.
		/// </summary>
		private ArrayList cards=new ArrayList();
		/// <summary>
		/// Module tables from the last ClientRights element, searched by CheckRights.
		/// </summary>
		private ArrayList rights=new ArrayList();
		
		#endregion

		#region Constructor
		public ClientInfo(XMLElement xml)
		{
			init(xml);
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Single pass over the direct children; unknown element names are ignored. Banks
		/// accumulate, whereas a second ClientCards or ClientRights element replaces the list built
		/// from the first. Root attributes are copied first, so an attr child with the same
		/// upper-cased name overwrites them.
		/// </summary>
		private void init(XMLElement xml)
		{
			mainClientInfo=new Hashtable();
			addProperties(xml,mainClientInfo);
			System.Collections.IEnumerator ie2 = xml.getChildren().GetEnumerator();
			while(ie2.MoveNext())
			{
				XMLElement xmlitem=(XMLElement)ie2.Current;
				if(xmlitem.getName().Equals("attr"))
				{
					addAttribute(xmlitem,mainClientInfo);
				}
				else
					if(xmlitem.getName()=="ContactInfo")
				{
					mainClientInfo["ContactInfo"]=makeContactInfo(xmlitem);
				}
					else
					if(xmlitem.getName()=="IDCard")
				{
					// IDCard is parsed the same way as ContactInfo: attributes plus attr
					// name/value children.
					mainClientInfo["IDCard"]=makeContactInfo(xmlitem);
				}
					else
					if(xmlitem.getName()=="Bank")
				{
					banks.Add(makeBank(xmlitem));
				}
					else
					if(xmlitem.getName()=="ClientCards")
				{
					cards=makeCards(xmlitem);
				}
					else
					if(xmlitem.getName()=="ClientRights")
				{
					rights=makeRights(xmlitem);
				}
			}
		}
		
		/// <summary>
		/// Stores val under the upper-cased name attribute and replaces any earlier value. An attr
		/// element needs a name attribute, because that attribute is upper-cased directly.
		/// </summary>
		private void addAttribute(XMLElement attr,Hashtable target)
		{
			if(attr.getName()=="attr")
			{
				target[((String)attr.getAttribute("name")).ToUpper()]=attr.getAttribute("val");
			}
		}
		
		/// <summary>
		/// Copies every attribute into target with its key upper-cased, so name and NAME land on
		/// the same key and whichever is enumerated last wins.
		/// </summary>
		private void addProperties(XMLElement xml, Hashtable target)
		{
			System.Collections.IEnumerator i = xml.attributes.Keys.GetEnumerator();
			string key;
			while(i.MoveNext())
			{
				key = (String)i.Current;
				target[key.ToUpper()] = xml.getAttribute(key);
			}
		}

		/// <summary>
		/// Only Account children are read. Each one becomes a table of upper-cased attributes,
		/// which supplies the NUMBER, TYPE, STATE, CURRENCY and REMAINDER keys that the account
		/// getters read later.
		/// </summary>
		private ArrayList makeAccounts(XMLElement xml)
		{
			ArrayList accs = new ArrayList();
			System.Collections.IEnumerator i = xml.getNodes("Account").GetEnumerator();
			
			Hashtable hash;
			while(i.MoveNext())
			{
				hash = new Hashtable();
				addProperties((XMLElement)i.Current,hash);
				accs.Add(hash);
			}
			return accs;
		}
		
		/// <summary>
		/// Each Card becomes a table of its upper-cased attributes plus two extra keys: ID, a copy
		/// of NUMBER, and MASKED_NUMBER. Every card needs a number attribute, because the masking
		/// routine reads its length.
		/// </summary>
		private ArrayList makeCards(XMLElement xml)
		{
			ArrayList crds = new ArrayList();
			System.Collections.IEnumerator i = xml.getNodes("Card").GetEnumerator();
			Hashtable hash;
			String number;
			while(i.MoveNext())
			{
				hash = new Hashtable();
				addProperties((XMLElement)i.Current,hash);
				number = ((String)hash["NUMBER"]);
				hash["ID"] = number; 
				hash["MASKED_NUMBER"] = getMaskedString(number, 4, '*');
				crds.Add(hash);
			}
			return crds;			
		}

		/// <summary>
		/// Masks all but the last groupSize characters and writes a space after every groupSize
		/// masks, then appends a space and the unmasked tail. For a 16-character number and
		/// groupSize 4, the loop runs while pos &lt; 12 and yields "**** **** ****", followed by a
		/// space and the last four characters; "123456" gives "** 3456". After a space, pos steps
		/// back and group resets to -1, so the same position gets its mask on the next pass. Inputs
		/// shorter than four characters get a fixed three-group prefix instead.
		/// </summary>
		private static string getMaskedString(String str, int groupSize, char mask) 
		{
			System.Text.StringBuilder masked = new System.Text.StringBuilder();

			if (str.Length < 4) 
			{
				masked.Append("**** **** **** " + str);
				return masked.ToString();
			}

			int group = 0;
			int pos = 0;
			while (pos < str.Length - groupSize) 
			{
				if (group != groupSize) 
				{
					masked.Append(mask); // маскируем
				} 
				else 
				{
					masked.Append(" "); // новая группа
					pos--;
					group = -1;
				}
			pos++;
			group++;
			}
			masked.Append(" ");
			masked.Append(str.Substring(str.Length - groupSize)); // последние 4 цифры

			return masked.ToString();	
		}
		
		/// <summary>
		/// Each module child becomes a table of its upper-cased attributes; CheckRights matches on
		/// its NAME key.
		/// </summary>
		private ArrayList makeRights(XMLElement xml)
		{
			ArrayList rights = new ArrayList();
			System.Collections.IEnumerator i = xml.getNodes("module").GetEnumerator();
			Hashtable right;
			while(i.MoveNext())
			{
				right = new Hashtable();
				addProperties((XMLElement)i.Current,right);
				rights.Add(right);
			}
			return rights;
		}
		
		private Hashtable makeContactInfo(XMLElement xml)
		{
			Hashtable ci=new Hashtable();
			addProperties(xml,ci);
			System.Collections.IEnumerator ie = xml.getNodes("attr").GetEnumerator();
			while(ie.MoveNext())
			{ 
				XMLElement attr=(XMLElement)ie.Current;
				addAttribute(attr,ci);
			}
			return ci;
		}
		
		/// <summary>
		/// Builds one bank table from upper-cased attributes, attr children, a ContactInfo
		/// sub-table, the account list and BIC data. Accounts is always set, to an empty list when
		/// there is no ClientAccounts child, so a filtered getAccounts can read its Count. Only the
		/// last ClientAccounts child is kept.
		/// </summary>
		private Hashtable makeBank(XMLElement xml)
		{
			Hashtable bank = new Hashtable();
			
			addProperties(xml,bank);
			
			ArrayList accs=new ArrayList();
			
			System.Collections.IEnumerator ie =xml.getChildren().GetEnumerator();

			while(ie.MoveNext())
			{
				XMLElement node=(XMLElement)ie.Current;
				if(node.getName().Equals("attr"))
				{
					addAttribute(node,bank);
				}
				else
					if(node.getName().Equals("ContactInfo"))
				{
					bank["ContactInfo"] = makeContactInfo(node);
				}
					else
					if(node.getName()=="ClientAccounts")
				{
					accs=makeAccounts(node);
				}
					else
					if(node.getName()=="BIC") 
				{
					// бик добавляем отдельными полями, чтобы было удобно работать в скрипте
					if (node.getAttribute("type").ToString() == "BIC")
					{
						// A local BIC also exposes its correspondent account as BIC_ACC. Every BIC
						// element needs a type attribute, because ToString is called on that
						// attribute.
						bank["BIC_CODE"] = node.getAttribute("code");
						bank["BIC_ACC"] = node.getAttribute("acc");
					} 
					else if ((node.getAttribute("type")).ToString() == "SWIFT") 
					{
						bank["SWIFT_CODE"] = node.getAttribute("code");
					}
					else if ((node.getAttribute("type")).ToString() == "IBANK") 
					{
						bank["IBANK_CODE"] = node.getAttribute("code");
					}
					// бик кладем в банки по ключу (кодБИК+тип бика=таблица) 
					// сейчас есть тип "BIC" - локальный бик, "SWIFT" - свифт и "IBANK"
					Hashtable bic = makeBIC(node);
					// For example, code X and type SWIFT give the key XSWIFT. getBank finds a bank
					// by probing exactly this concatenation, so callers must spell the type as the
					// server sends it.
					bank[bic["CODE"]+((String)bic["TYPE"])]=bic;
				}
			}
			bank["Accounts"]=accs;
			return bank;
		}
		
		private Hashtable makeBIC(XMLElement xml)
		{
			Hashtable bic = new Hashtable();
			addProperties(xml,bic);
			return bic;
		}
		
		/// <summary>
		/// Turns a state id into its VALUE text through the account-state thesaurus topic; the id
		/// is placed unquoted in the selector *[ID=...].
		/// </summary>
		private string getAccountState(string id)
		{
			ThesaurusManager tmgr = ThesaurusManager.getInstance();
			Topic states = tmgr.getTopic("resources:main:ref/account_state");
			return (string)states.getTopicItem("*[ID="+id+"]", "VALUE");
		}

		/// <summary>
		/// Works like getAccountState but for types, and returns null when no item matches the id;
		/// getAccounts uses that null to drop accounts of unknown type.
		/// </summary>
		private string getAccountType(string id)
		{
			ThesaurusManager tmgr = ThesaurusManager.getInstance();
			Topic types = tmgr.getTopic("resources:main:ref/account_type");
			Topic type=types.getTopic("*[ID="+id+"]");
			if(type==null) return null;
			return (string)type.getItem("VALUE");
		}
		#endregion
		
		#region Public Methods
		/**
		 * возвращает некоторые данные из информации о клиенте. Целиком информация представлена как набор блоков с переменным набором атрибутов. 
		 * @param name - имя атрибута, запрашиваемого
		 */ 
		public object getField(string name)
		{
			return mainClientInfo[name];
		}

		public ArrayList getBanks()
		{
			return this.banks;
		}

		public 	ArrayList getRights()
		{
			return this.rights;
		}

		/// <summary>
		/// Linear search for a module whose NAME equals name exactly, case included. Every module
		/// entry needs a NAME, because Equals is called on it.
		/// </summary>
		public bool CheckRights(string name)
		{
			for(int i=0; i<rights.Count; i++)
			{
				Hashtable right=((Hashtable)(rights[i]));
				if(((string)right["NAME"]).Equals(name))
				{
					return true;
				}
			}
			return false;
		}

		// ищет в списке банк по коду и типу кода
		public Hashtable getBank(String id,String code_type)
		{
			// Returns the first bank that holds the key id+code_type, or null if none does. For
			// example, id X and code_type BIC probe the key XBIC.
			Hashtable targetbank = null;
			for (int i = 0; i < banks.Count; i++) 
			{
				Hashtable bank = ((Hashtable)(banks[i]));
				if (bank[id+code_type]!=null)
				{
					targetbank=bank;
					break;
				}
			}
			return targetbank;
		}
		
		/**
		 * получить набор номеров счетов, удовлетворяющих фильтру.
		 * формат фильтра: TYPE=1,3;CUR=ÐÐÐ. Фильтр TYPE определяет отбор по типу счета: ТЕКУЩИЙ, ДЕПОЗИТНЫЙ, СБЕРЕГАТЕЛЬНЫЙ, КАРТОЧНЫЙ, КРЕДИТНЫЙ, ЛИЗИНГО. Фактический отбор осуществляется по коду типа счетов: 01234 (0-текущий, 1-депозитный, 2-сберегательный, 3-карточный, 4-кредитный, 5-лизинга). Фильтр CUR определяет тип валюты.
		 * @param id - бик (кор. банка) либо swift-код, который мы хотим получить информацию об этом банке
		 * @param code_type - BIC или SWIFT
		 * @param filter - отбор (см. выше)
		 * @result набор номера счетов, удовлетворяющих условиям, упакованных в структру {NUMBER: номер, BALANCE: исходящий остаток, CURRENCY:код валюты}
		 */
		public ArrayList getAccounts(String id,String code_type,String filter)
		{
			return getAccounts (id, code_type, filter, false);
		}

		/// <summary>
		/// Returns an empty list for an unknown bank. With an empty filter it returns the bank's
		/// own stored Accounts list, not a copy. Otherwise the filter is split on ';' into TYPE=
		/// and CUR= parts. Other parts are ignored, a repeated part overrides the earlier one, and
		/// a leading '!' inverts that part.
		/// </summary>
		public ArrayList getAccounts(String id, String code_type, String filter, bool allowClosed)
		{
			Hashtable bank = getBank(id,code_type);
			ArrayList allaccs = new ArrayList();
			if (bank!=null)
			{
				if (filter==null || filter.Equals(""))
				{
					return (ArrayList)(bank["Accounts"]);
				}
				
				StringTokenizer st = new StringTokenizer(filter, ";");

				string typeFilter = "";
				string curFilter = "";
				bool type_not = false;
				bool cur_not = false;
				while(st.hasMoreTokens())
				{
					string str = st.nextToken();

					int pos;
					if (str.StartsWith("TYPE=")) 
					{
						pos = str.IndexOf("=");
						typeFilter = (pos!=-1) ? str.Substring(pos+1) : "";
						if (!typeFilter.Equals(""))
						{
							type_not = typeFilter.StartsWith("!");
							if (type_not) typeFilter = typeFilter.Substring(1);
						}
					} 
					else
						if (str.StartsWith("CUR="))
					{
						pos = str.IndexOf("=");
						curFilter = (pos!=-1) ? str.Substring(pos+1) : "";
						if (!curFilter.Equals("")) 
						{
							cur_not = curFilter.StartsWith("!");
							if (cur_not) curFilter = curFilter.Substring(1);
						}
					}
				}
				ArrayList accs = (ArrayList)(bank["Accounts"]);
				
				for (int i = 0; i < accs.Count; i++) 
				{
					Hashtable account = ((Hashtable)(accs[i]));
					String typeText=getAccountType((String) account["TYPE"]);
					// Accounts whose TYPE has no thesaurus entry are skipped whenever the filter
					// is non-empty. This holds even when the filter has only a CUR part or a
					// negated TYPE.
					if(typeText==null) continue;
					
					String acc_state_id =  (String)(account["STATE"]);
					String stateText = getAccountState(acc_state_id);
					// A type entry without a state in parentheses is matched against the thesaurus
					// text for state id 2, or against the literal fallback if that lookup yields
					// null.
					String default_state = getAccountState("2");
					if(default_state==null) default_state="Все операции";
					// Type entries are separated by '#' or '&' (the filter has already been split
					// on ';'), so a comma is not a separator here. Each entry is a type text,
					// optionally followed by a state text in parentheses, and both are compared
					// with the thesaurus texts of the account's TYPE and STATE, not with the raw
					// codes. For example, TYPE=T1(S1)#T2 lists an account whose type text is T1
					// and state text is S1, or whose type text is T2 in the default state.
					StringTokenizer st_acc_types = new StringTokenizer(typeFilter,";#&");
					
					bool acc_type_is_listed=false;
					if (!typeFilter.Equals(""))
					{
						while(st_acc_types.hasMoreTokens())
						{
							String nextstr=st_acc_types.nextToken();
							String acc_state="";
							int acc_state_start=nextstr.IndexOf("(");
							int acc_state_end=nextstr.IndexOf(")");
							if(acc_state_start>-1&&acc_state_end>acc_state_start)
							{
								acc_state=nextstr.Substring(acc_state_start+1, acc_state_end-acc_state_start-1);
								nextstr=nextstr.Substring(0,acc_state_start);
							}
							else
							{
								acc_state=default_state;
							}
							if (nextstr.Equals(typeText)&&acc_state.Equals(stateText))
							{
								acc_type_is_listed=true;
								break;
							}							
						}
					}
					
					// With no TYPE part every account passes this check; with '!' only unlisted
					// accounts pass.
					bool typeMatches=(typeFilter.Equals(""))?true:(type_not)?!acc_type_is_listed:acc_type_is_listed;
					
					// CURRENCY is compared by exact string equality. When a CUR part is given,
					// every account needs a CURRENCY value, because Equals is called on it.
					bool curcheck=(curFilter.Equals(""))? true:(cur_not)? !((account["CURRENCY"].Equals(curFilter))):((account["CURRENCY"].Equals(curFilter)));
					if (typeMatches&&curcheck)
					{
						allaccs.Add(account);
					}
					
				}
			}
			return allaccs;
		}
		/**
		 * получить массив хэшей вида { ID: xxxxx, CODE_CUR: xxxx, REMAINDER: xxxx} с параметрами счетов от определенного банка согласно фильтру filter.
		 * @param id - бик (кор. банка) либо swift-код, который мы хотим получить информацию об этом банке
		 * @param code_type - BIC или SWIFT
		 * @param filter - отбор (см. getAccounts)
		 * @result возвращается массив данных о счетах с некоторыми полями из них.
		 */
		public ArrayList getAccountsInfo(String id,String code_type,String filter)
		{
			// Projects each filtered account into a fixed shape: ID and NUM both hold NUMBER,
			// NAME_CUR is always empty, and TYPE is replaced by its thesaurus text. Missing
			// attributes become null values, not missing keys.
			ArrayList accounts = getAccounts(id,code_type,filter);
			ArrayList allaccs = new ArrayList();
			for (int i =0; i < accounts.Count; i++) 
			{
				Hashtable info = new Hashtable();
				Hashtable account = (Hashtable)accounts[i];
				info.Add("ID",account["NUMBER"]);
				info.Add("NUM",account["NUMBER"]);
				info.Add("CODE_CUR",account["CURRENCY"]);
				info.Add("REMAINDER",account["REMAINDER"]);
				info.Add("CONTRACT_NUM",account["CONTRACT_NUM"]);
				info.Add("NAME_CUR","");
				info.Add("DEPOSIT_TYPE", account["DEPOSIT_TYPE"]);
				info.Add("TYPE",getAccountType((string)account["TYPE"]));
				allaccs.Add(info);
			}
			return allaccs;
		}
		/**
		 * получить номера счетов
		 * @param id - бик (кор. банка) либо swift-код, который мы хотим получить информацию об этом банке
		 * @param code_type - BIC или SWIFT
		 * @param filter - отбор (см. выше)
		 */
		public ArrayList getAccountsVector(String id,String code_type,String filter)
		{
			
			// Applies the same filtering as getAccounts and keeps only the NUMBER values, in the
			// same order.
			ArrayList al = getAccounts(id,code_type,filter);
			ArrayList v = new ArrayList();
			
			for (int i = 0; i < al.Count; i++) 
			{
				Hashtable ht = (Hashtable)(al[i]);
				v.Add(ht["NUMBER"]);
			}
			return v;
		}
		
		/**
		 * получить инфморацию о банках клиента
		 * @return возвращает список банков в виде набора хэш-таблиц с информацией о них типа {ID: <BIC>, BIC: <BIC>, ACC: <корсчет>, NAME: <наименование банка>}. Пока мы работаем только с БИК и корсчетом, так что не важна разница между полями ID и BIC
		 */
		public ArrayList getBanksInfo()
		{
			// ID and BIC both come from BIC_CODE, so a bank without a BIC-type entry yields nulls
			// there. SWIFT and IBANK codes are not included.
			ArrayList v = new ArrayList();
			System.Collections.IEnumerator enumerator = this.banks.GetEnumerator();
			while (enumerator.MoveNext())
			{
				Hashtable info = new Hashtable();
				Hashtable bank = (Hashtable)enumerator.Current;
				info.Add("ID", (string)bank["BIC_CODE"]);
				info.Add("BIC", (string)bank["BIC_CODE"]);
				info.Add("ACC", (string)bank["BIC_ACC"]);
				info.Add("NAME", (string)bank["NAME"]);
				v.Add(info);
			}
			return v;
		}
		/**
		 * получить параметры определенного счета
		 * @param accN - номер счета
		 * @param id - бик (кор. банка) либо swift-код, который мы хотим получить информацию об этом банке
		 * @param code_type - BIC или SWIFT
		 * @result набор атрибутов аккаунта
		 */
		public Hashtable getAccount(string accN, String id,String code_type)
		{
			// Searches the bank's full, unfiltered account list by exact equality on NUMBER.
			// Returns null when either the bank or the number is unknown.
			ArrayList al = getAccounts(id,code_type, null);
			for (int i = 0; i < al.Count; i++) 
			{
				if(((Hashtable)(al[i]))["NUMBER"].ToString()==accN)
				{
					return (Hashtable)(al[i]);
				}
			}
			return null;
		}
		
		/**
		 * получить параметры определенной карты
		 * @param cardNum - номер карты
		 * @result набор аттрибутов карты
		 */
		public Hashtable getCard(string cardNum)
		{
			// Matches on the full NUMBER, not MASKED_NUMBER. The first match wins, and null is
			// returned when nothing matches.
			for (int i = 0; i < cards.Count; i++) 
			{
				if(((Hashtable)(cards[i]))["NUMBER"].ToString()==cardNum) 
				{
					return (Hashtable)(cards[i]);
				}
			}
			return null;
		}
		
		/**
		 * получить набор карт, удовлетворяющих фильтру.
		 * формат фильтра: TYPE=1,3;CUR=ÐÐÐ. Фильтр TYPE определяет отбор по типу счета: ТЕКУЩИЙ, ДЕПОЗИТНЫЙ, СБЕРЕГАТЕЛЬНЫЙ, КАРТОЧНЫЙ, КРЕДИТНЫЙ, ЛИЗИНГО. Фактический отбор осуществляется по коду типа счетов: 01234 (0-текущий, 1-депозитный, 2-сберегательный, 3-карточный, 4-кредитный, 5-лизинга). Фильтр CUR определяет тип валюты.
		 * @param filter - отбор (см. выше)
		 * @result набор хеш-таблиц карт, удовлетворяющих условиям
		 */
		public ArrayList getCards(String filter)
		{
			// An empty filter returns the stored card list itself. Otherwise TYPE=, CUR= and
			// STATE= parts are parsed as in getAccounts, each with optional '!' negation.
			if (filter==null || filter.Equals(""))
			{
				return cards;
			}
			
			ArrayList allCards = new ArrayList();
			
			StringTokenizer st = new StringTokenizer(filter, ";");

			string typeFilter = "";
			string curFilter = "";
			string stateFilter = "";
			bool type_not = false;
			bool cur_not = false;
			bool state_not = false;
			while(st.hasMoreTokens())
			{
				string str = st.nextToken();

				int pos;
				if (str.StartsWith("TYPE=")) 
				{
					pos = str.IndexOf("=");
					typeFilter = (pos!=-1) ? str.Substring(pos+1) : "";
					if (!typeFilter.Equals(""))
					{
						type_not = typeFilter.StartsWith("!");
						if (type_not) typeFilter = typeFilter.Substring(1);
					}
				} 
				else
					if (str.StartsWith("CUR="))
				{
					pos = str.IndexOf("=");
					curFilter = (pos!=-1) ? str.Substring(pos+1) : "";
					if (!curFilter.Equals("")) 
					{
						cur_not = curFilter.StartsWith("!");
						if (cur_not) curFilter = curFilter.Substring(1);
					}
				}
				else
					if (str.StartsWith("STATE=")) 
				{
					pos = str.IndexOf("=");
					stateFilter = (pos!=-1) ? str.Substring(pos+1) : "";
					if (!stateFilter.Equals(""))
					{
						state_not = stateFilter.StartsWith("!");
						if (state_not) stateFilter = stateFilter.Substring(1);
					}
				} 				
			}
			
			int to = cards.Count;
			
			for (int i = 0; i < to; i++) 
			{
				Hashtable card = (Hashtable)(cards[i]);
				String cardType=(String) card["TYPE"];
				
				// Type matching is a substring test on the raw TYPE code. With TYPE=1,3 a card of
				// type 3 passes, because "3" occurs in "1,3". Once a TYPE part is given, every
				// card needs a TYPE value.
				bool typecheck = (typeFilter.Equals(""))  ? true:(type_not)?!(typeFilter.IndexOf(cardType)!=-1):(typeFilter.IndexOf(cardType)!=-1);
				
				// Cards keep their currency under CUR, while accounts use CURRENCY.
				bool curcheck = (curFilter.Equals(""))? true:(cur_not)? !((card["CUR"].Equals(curFilter))):((card["CUR"].Equals(curFilter)));

				String card_state =  (String)(card["STATE"]);
				// States are raw STATE codes separated by '#' or '&' and compared exactly, with no
				// thesaurus lookup. For example, STATE=!0#1 keeps the cards whose STATE is neither
				// 0 nor 1.
				StringTokenizer st_states = new StringTokenizer(stateFilter,";#&");
				
				bool state_is_listed=false;
				if (!stateFilter.Equals(""))
				{
					while(st_states.hasMoreTokens())
					{
						String nextstr=st_states.nextToken();
						if (nextstr.Equals(card_state))
						{
							state_is_listed=true;
							break;
						}
					}
				}
				
				bool stcheck = (stateFilter.Equals(""))?true:(state_not)?!state_is_listed:state_is_listed;
				
				if (typecheck&&curcheck&&stcheck)
				{
					allCards.Add(card);
				}
				
			}
			return allCards;
		}
		
		/**
		 * получить инфморацию о картах клиента
		 * @return возвращает список карт в виде набора хэш-таблиц с информацией о них
		 */
		public ArrayList getCardsInfo()
		{
			// Returns the same stored list as an unfiltered getCards.
			return cards;
		}
		#endregion
	}
}
