/*
 * Holds a document's fields as ContentItems in definition order, indexed both by name and by id,
 * and stores each field's value. Fields whose formatter is "list" own a DocumentContentTable of
 * record Contents, built from the field's child definitions and keyed by index strings. ToString
 * renders name=value lines, with records written as fieldName.index.field, and getEncoded turns
 * that text into bytes. writeTo and parseFrom instead exchange escaped id=value lines, with
 * records as listId.index.fieldId, ending in an empty line. checkRequiredField and checkSyntax
 * walk the fields in order and report the first failing name.
 */
using System;
using System.Collections;
using System.IO;
using Garrevik.Handy.Util;
using Garrevik.Handy.Text;
using Garrevik.Handy.Util.Xml;
using System.Text;


namespace Garrevik.Handy.Document
{
	public class Content
	{
		public Content()
		{}

		/// <summary>
		/// Reads TYPE and treats every child as a field definition; a child not named field, in any
		/// letter case, throws ArgumentException.
		/// </summary>
		public Content(XMLElement elem)
		{
			type=elem.getStringAttribute("TYPE");
			foreach(XMLElement item in elem.children)
			{
				addContentItem(item);
			}
		}

		public Content(string type,ContentItem[] items)
		{
			this.type=type;
			for(int i=0;i<items.Length;i++)
			{
				addContentItem(items[i]);
			}
		}

		private void addContentItem(XMLElement xml)
		{
			if(!"field".ToUpper().Equals(xml.getName().ToUpper()))
				throw new ArgumentException("Incorrect field defintion:"+xml.ToString());
						
			ContentItem item=new ContentItem(xml);
			addContentItem(item);
		}

		/// <summary>
		/// names fixes the order of every output. A repeated name is listed twice in names, while
		/// both tables keep only the last item with that name or id.
		/// </summary>
		private void addContentItem(ContentItem item)
		{
			names.Add(item.getName());
			content[item.getName()]=item;
			idContent[item.getId()]=item;
        }

		
		private readonly Hashtable content=new Hashtable();
		private readonly Hashtable idContent=new Hashtable();
		private readonly ArrayList names=new ArrayList();

		/// <summary>
		/// For an unknown name getContentItem returns null, so this throws NullReferenceException,
		/// whereas Set and setById throw ArgumentException.
		/// </summary>
		public string Get(string name)
		{
			ContentItem item=getContentItem(name);
			return item.getValue();
		}

		public string getDescription(string name)
		{
			ContentItem item=getContentItem(name);
			return item.getDescription();
		}

		public ContentItem getContentItem(string name)
		{
			if(name==null)
				throw new ArgumentException("Name can't be null");			
			return (ContentItem)content[name];
		}

		public void Set(string name,string value)
		{
			ContentItem item=(ContentItem)content[name];
			if(item==null)
				throw new ArgumentException("Field "+name+" not found!");
			item.setValue(value);
		}
		
		public void setById(string id,string value)
		{
			if(id==null)
				throw new ArgumentException("ID can't be null");	
			ContentItem item=(ContentItem)idContent[id];			
			if(item==null)
				throw new ArgumentException("Field with ID="+id+" not found!");
			item.setValue(value);
		}

		public bool required(string name)
		{			
			ContentItem item=(ContentItem)content[name];
			if(item==null)
				throw new ArgumentException("Field "+name+" not found!");			
			return item.isRequired();			
		}


		//Returns the name of the first required field that is empty, or null
		public string  checkRequiredField()
		{			
			// Empty means null or zero length. Fields are tested in definition order, so the
			// earliest listed field is reported.
			for(int i=0;i<names.Count;i++)
			{
				string name=(string)names[i];
				ContentItem item=(ContentItem)content[name];
				if(item.isEmpty() && item.isRequired())
					return name;
			}
			return null;
		}

		/// <summary>
		/// Returns the name of the first field whose ContentItem.checkSyntax fails, or null; an
		/// empty required field also fails here.
		/// </summary>
		public virtual string checkSyntax() 
		{
			for(int i=0;i<names.Count;i++)
			{
				string name=(string)names[i];
				ContentItem item=(ContentItem)content[name];
				if(!item.checkSyntax())
					return name;
			}
			return null;
		}

		/// <summary>
		/// Values come in definition order and may be null. A list field contributes its item's own
		/// value, not its records.
		/// </summary>
		public ArrayList values()
		{
			ArrayList result=new ArrayList(names.Count);
			for(int i=0;i<names.Count;i++)
			{
				string value=Get((string)names[i]);
				result.Add(value);
			}
			return result;			
		}

		/// <summary>
		/// Returns a copy, so callers can change the list without touching field order.
		/// </summary>
		public ArrayList keys()
		{
			object[] a =new object[names.Count];
			names.CopyTo(a);
			return new ArrayList(a);
		}

		/// <summary>
		/// A null enc falls back to the two-bytes-per-char form; any other enc gives the
		/// bytes of ToString() in that encoding.
		/// </summary>
		public byte[] getEncoded(string enc)
		{
			if(enc==null)
				return getEncoded();

			return Encoding.GetEncoding(enc).GetBytes(ToString());
		}

		public virtual byte[] getEncoded()
		{
			char[] chars=ToString().ToCharArray();
			return chars2Bytes(chars);
		}		
		
		public virtual byte[] getEncodedWithExcludedFields()
		{
			char[] chars=ToString(true).ToCharArray();
			return chars2Bytes(chars);
		}
		
		/// <summary>
		/// Writes each UTF-16 code unit high byte first, so 'A' (0x0041) becomes 0x00, 0x41; the
		/// result is always twice the char count.
		/// </summary>
		private byte[] chars2Bytes(char[] chars)
		{
			byte[] b=new byte[chars.Length<<1];
			for(int i=0;i<chars.Length;i++)
			{       
				b[i<<1]     =(byte)((chars[i]&0xFF00)>>8);
				b[(i<<1)+1] =(byte)((chars[i]&0x00FF));
			}
			return b;
		}


		private byte[] signature;
		public string type;

		public virtual void setSignature(byte[] signature)
		{
			this.signature=signature;
		}

		public virtual byte[] getSignature()
		{
			return signature;
		}

		/// <summary>
		/// An unknown name gives null rather than an exception.
		/// </summary>
		public Validator getValidator(string name)
		{
			ContentItem item=getContentItem(name);
			if(item==null)
				return null;
			return item.getValidator();
		}
		
		/// <summary>
		/// Maps every field name to its validator, in Hashtable order.
		/// </summary>
		public Hashtable getValidators()
		{
			Hashtable ht=new Hashtable();
			IDictionaryEnumerator ide=content.GetEnumerator();
			
			while(ide.MoveNext())
			{
				string key=(string)ide.Key;
				ContentItem item=(ContentItem)ide.Value;				
				ht[key]=item.getValidator();
			}
			
			return ht;
		}

		public override string ToString()
		{
			return ToString(false);
		}
		
		public string  ToString(bool withExcluded)
		{		
			return ToString("",withExcluded);
		}

		/// <summary>
		/// List fields are written through their table whatever their exclude flag, and without
		/// this prefix. Other fields appear when withExcluded is true or when they are not
		/// excluded. Values are not escaped here. Example: field sum holding 10, plus record 0 of
		/// list rows with acc set to 1, give "sum=10\n" and "rows.0.acc=1\n".
		/// </summary>
		public string ToString(string prefix,bool withExcluded)
		{
			StringBuilder sb=new StringBuilder(256);
			
			for(int i = 0, n=names.Count;i<n;i++)
			{
				string name=(string)names[i];	
				ContentItem item=(ContentItem)content[name];
				
				if("list".Equals(item.getFormatter()))
				{				
					string id=item.getId();
					DocumentContentTable  dct=getDocumentContentTableById(id);
					sb.Append(dct.ToString(withExcluded));	
				}
				else if(withExcluded || !item.isExclude())
				{
					string value=item.getValue();
					sb.Append(prefix)
						.Append(name)
						.Append('=')
						.Append(value==null ? "": value)
						.Append('\n');
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Ends with an empty line, which parseFrom and ContentUtils.readContent treat as the end
		/// of the block; no Content-Type line is written.
		/// </summary>
		public virtual void writeTo(StreamWriter w)
		{
			writeTo(w,"");		
			w.Write('\n');					
		}
  
		private void writeTo(StreamWriter w,string prefix)
		{
			int j=0;
			
			for(int i = 0, n=names.Count;i<n;i++)
			{
				string name=(string)names[i];	
				ContentItem item=(ContentItem)content[name];
				
				if("list".Equals(item.getFormatter()))
				{				
					string id=item.getId();
					DocumentContentTable  dct=getDocumentContentTableById(id);
					int[] keys=dct.Keys();
					for(j = 0;j<keys.Length;j++)
					{
						Content cnt=dct.Get(keys[j].ToString());
						cnt.writeTo(w,id+"."+keys[j].ToString()+".");
					}
				}
				else
				{
					string id=item.getId();
					string value=item.getValue();
					string line = prefix+id+"="+((value==null)? "":value);
					char[] cc=line.ToCharArray();
					for(int k = 0;k<cc.Length;k++)
						switch(cc[k])
						{
							case '\n':w.Write('\\');w.Write('n'); break;
							case '\\':w.Write('\\');w.Write('\\'); break;	
							default: w.Write(cc[k]); break;
						}
					w.Write('\n');
				}
			}
		}

		/// <summary>
		/// Decodes lines exactly like ContentUtils.readContent and stops at an empty line or end of
		/// input. Each pair is then routed: Content-Type sets the type, dotted keys go to list
		/// records and all others go to setById.
		/// </summary>
		public void parseFrom(StreamReader r)
		{	
			char[] cb=new char[80];
			int count;
			int c=r.Read();
			while(c!='\n' && c>=0)
			{
				count=0;
				while(c!='\n' && c>=0)
				{
					int nextChar=0;
					if(c=='\\')
					{
						
						switch(c=r.Read())
						{
							case '\\':
								c='\\';
								nextChar=r.Read();
								break;
							case 'n':
								c='\n';
								nextChar=r.Read();
								break;
							default:
								nextChar=c;
								c='\\';
								break;
						}
					}
					else
						nextChar=r.Read();

					if(count>=cb.Length)
					{
						char[] tcb=new char[cb.Length*2];
						Array.Copy(cb,0,tcb,0,count);
						cb=tcb;
					}
					cb[count++]=(char)c;
					c=nextChar;
				}
				c=r.Read();
					

				string line=new String(cb,0,count);
				int i=line.IndexOf('=');
				if(i!=-1)
				{
					string name =line.Substring(0,i);
					string value=line.Substring(i+1);
					if("Content-Type"==name) 
					{
						setType(value);
					}												
					else if (name.IndexOf('.')!=-1) 
					{
						// Splits 5.2.7 into list id 5, record index 2 and record field id 7; the
						// field id keeps any further dots. A key with only one dot, such as 5.2,
						// makes Substring(0,-1) throw ArgumentOutOfRangeException.
						int j=name.IndexOf('.');
						string listId=name.Substring(0,j);
						name = name.Substring(j+1);						
						j=name.IndexOf('.');
						string recordIdx=name.Substring(0,j);						
						string recordField=name.Substring(j+1);
						string recordValue=line.Substring(i+1);
						setById(listId,recordIdx,recordField,recordValue);
					}
					else 
					{
						// An unknown id throws ArgumentException, which ends the parse partway
						// through with earlier fields already set.
						setById(name,value);
					}                    
				}
			}
		}
        
		public string getType()
		{
			return type;
		}

		/// <summary>
		/// Carries field definitions only; values, descriptions and list record definitions are not
		/// written.
		/// </summary>
		public XMLElement toXMLElement()
		{
			XMLElement doc=new XMLElement("document");
			doc.setAttribute("TYPE",getType());
			
			for(int i=0;i<names.Count;i++)
			{
				string name=(string)names[i];
				ContentItem item=getContentItem(name);
				XMLElement field=new XMLElement("field");
				field.setAttribute("ID",item.getId());
				field.setAttribute("NAME",item.getName());
				field.setAttribute("FORMATER",item.getFormatter());
				field.setAttribute("FORMATER-RULE",item.getFormatterRule());
				field.setAttribute("REQUIRED",(item.isRequired())? "1":"0");
				field.setAttribute("EXCLUDE",(item.isExclude())? "1":"0");
				doc.addChild(field);
			}
			return doc;
		}

		private void setType(string type)
		{
			this.type=type;
		}

		public int getFieldRecordCount(string name)
		{
			if(name==null)
				throw new ArgumentException("Name can't be null!");
			DocumentContentTable dct=getDocumentContentTable(name);	
			return dct.size();
		}

		/// <summary>
		/// Creates and stores an empty record the first time an index is used, so record lines can
		/// arrive in any order.
		/// </summary>
		public void setById(string listId,string recordIdx,string recordFieldId,string recordValue)  
		{
			DocumentContentTable dct=getDocumentContentTableById(listId);		
			Content dc=dct.Get(recordIdx);
			if(dc==null)
			{
				dc=dct.createRecord();
				dct.Set(recordIdx,dc);
			}
			dc.setById(recordFieldId,recordValue);
		}

		public void Set(string name,string recordIdx,string recordField,string recordValue)
		{
			DocumentContentTable dct=getDocumentContentTable(name);		
			Content dc=dct.Get(recordIdx);
			if(dc==null)
			{
				dc=dct.createRecord();
				dct.Set(recordIdx,dc);
			}
			dc.Set(recordField,recordValue);
		}

		/// <summary>
		/// Reading a missing record also creates and stores an empty one, which raises size() as a
		/// side effect.
		/// </summary>
		public string Get(string name,string recordIdx,string recordField)
		{
			DocumentContentTable dct=getDocumentContentTable(name);
			Content dc=dct.Get(recordIdx);
			if(dc==null)
			{
				dc=dct.createRecord();
				dct.Set(recordIdx,dc);
			}
			return dc.Get(recordField);
		}

		/// <summary>
		/// Throws ArgumentException when the name is unknown or the field has no table;
		/// getDocumentContentTableById does the same lookup by id.
		/// </summary>
		private DocumentContentTable getDocumentContentTable(string name)
		{
			ContentItem item=(ContentItem)content[name];
			if(item==null)
				throw new ArgumentException("Field with name "+name+" not found!");
			DocumentContentTable dct=item.getList();	
			if(dct==null)
				throw new ArgumentException("Type of field "+name+" is not \" list\"!");
			return dct;
		}
		
		private DocumentContentTable getDocumentContentTableById(string id)
		{
			ContentItem item=(ContentItem)idContent[id];
			if(item==null)
				throw new ArgumentException("Field with id "+id+" not found!");
			DocumentContentTable dct=item.getList();	
			if(dct==null)
				throw new ArgumentException("Type of field "+id+" is not \" list\"!");
			return dct;
		}

		//Document Content Internal classes
		public class ContentItem 
		{		
			/// <summary>
			/// ID, NAME and FORMATER are mandatory, and DESC defaults to empty. REQUIRED is true
			/// unless the attribute is exactly "0", so a missing attribute means required; EXCLUDE
			/// is set only by "1".
			/// </summary>
			public ContentItem(XMLElement xml)
			{
				id = xml.getStringAttribute("ID");
				if (id == null) 
				{
					throw new ArgumentException("ID can not be null");
				}
            
				name = xml.getStringAttribute("NAME");
				if (name == null) 
				{
					throw new ArgumentException("NAME can not be null");
				}                        
    
				description = xml.getStringAttribute("DESC");
				if (description == null) 
				{
					description = "";
				}

				formatter = xml.getStringAttribute("FORMATER");
				if (formatter == null) 
				{
					throw new ArgumentException("FORMATER can not be null");
				}

				formatterRule = xml.getStringAttribute("FORMATER-RULE");
				// Only a list field with no FORMATER-RULE gets a table, built from this element's
				// children. A list field that has a rule keeps list null, so record calls on it
				// throw.
				if (formatter ==  "list" && formatterRule == null) 
				{
					formatterRule = "";
					list = new DocumentContentTable(name,xml);
				} 
				
				if (formatterRule == null) 
				{
					throw new ArgumentException("FORMATER can not be null");
				}
				@required= !("0"== xml.getStringAttribute("REQUIRED"));
				exclude = "1" == xml.getStringAttribute("EXCLUDE");
			}
		
			/// <summary>
			/// This constructor never creates a table, so a list item built here has getList()
			/// null.
			/// </summary>
			public ContentItem(string id, string name, string description, 
				string formatter,string formatterRule, 
				bool required, bool exclude) 
			{		
				this.id = id;
				this.name = name;
				this.description = description;
				this.formatter = formatter;
				this.formatterRule = formatterRule;
				this.required = required;
				this.exclude = exclude;
			}
			
			public void setValue(string value) 
			{
			 	this.value = value;
			}
		
			public string getValue() 
			{
				return value;
			}
		
			public string getName() 
			{
				return name;
			}

			public string getId() 
			{
				return id;
			}
		
			public string getDescription() 
			{
				return description;
			} 
		 
			public bool isRequired() 
			{
				return required;
			}
		
			public bool isExclude() 
			{
				return exclude;
			}
		
			public string getFormatter() 
			{
				return formatter;
			}
		
			public string getFormatterRule() 
			{
				return formatterRule;
			}

			public Validator getValidator()
			{
				return ValidatorFactory.GetValidator(formatter,formatterRule);
			}
			
			/// <summary>
			/// Empty values pass unless the field is required. Any exception from getting or
			/// running the validator counts as invalid.
			/// </summary>
			public bool checkSyntax() 
			{
				if (isEmpty()) 
				{
					if (required) 
					{
						return false;
					} 
					else 
					{
    						return true;
					}
				} 
				else 
				{
					try 
					{
						Validator validator=getValidator();
						return validator.IsValid(value);
					} 
					catch 
					{
						return false;
					}
				}
					
			}
		
			public bool isEmpty() 
			{
				return value == null || value.Length == 0;
			}
		
			public DocumentContentTable getList() 
			{
				return list;
			}
			
			public override string ToString() 
			{
				string str ="ID=["+id+"],";
				str += "NAME=["+name+"],";
				str += "FORMATER=["+formatter+"],";
				str += "FORMATER-RULE=["+formatterRule+"],";
				str += "DESC=["+description+"],";
				str += "REQUIRED=["+required+"],";
				str += "EXCLUDE=["+exclude+"],";
				str += "VALUE=["+value+"]";
			
				return str;
			}
 
			private string id; 
			private string name;
			private string description;
			private bool required;
			private bool exclude;
			private string formatter;
			private string formatterRule;	
			private string value;
			private DocumentContentTable list;			
		}
		    
		/// <summary>
		/// Holds one list field's records as Contents keyed by index strings; desc is the record
		/// definition each new record is built from.
		/// </summary>
		public class DocumentContentTable  
		{
			private Hashtable ht=new Hashtable();
			private XMLElement desc=null;
			private string fieldName=null;
			
			public DocumentContentTable(string name,XMLElement parentDesc)
			{
				XMLElement d=createXMLDescription(parentDesc);
				if(d==null)
					throw new System.ArgumentException("Incorrect field :"+name);
				this.desc=d;
				this.fieldName=name;
			}
			
			
			/// <summary>
			/// Copies the attributes of each child field definition into a new field element under
			/// a document element, which createRecord later parses.
			/// </summary>
			private XMLElement createXMLDescription(XMLElement parent)
			{		
				XMLElement doc=new XMLElement();		
				doc.setName("document");
				doc.setAttribute("type","list");		
				doc.setAttribute("desc","list");
				foreach(XMLElement p in parent.children)
				{
					IEnumerator ie=p.enumerateAttributeNames();
					XMLElement field=new XMLElement("field",true);
					while(ie.MoveNext())
					{
						string key=(string)ie.Current;
						string val=p.getStringAttribute(key);
						field.setAttribute(key,val);
					}
					doc.addChild(field);
				}		
				return doc;
			}

			public Content Get(string index)
			{
				return (Content)ht[index];
			}

			public void Set(string index,Content documentContent) 
			{
				ht[index]=documentContent;
			}

			/// <summary>
			/// Parses desc anew on every call, so each record has its own items and values.
			/// </summary>
			public Content createRecord()  
			{
				//создаем пустой документ
				return new Content(desc);				
			}

			public void clear() 
			{
				ht.Clear();
			}

			public int size() 
			{
				return ht.Keys.Count;
			}
   
			/// <summary>
			/// Parses every key as an int and sorts numerically, so "10" follows "2"; a non-numeric
			/// key throws FormatException.
			/// </summary>
			public int[] Keys()  
			{
				int[] result=new int[ht.Count];
				if(result.Length==0)
					return result;
				
				IEnumerator ie=ht.Keys.GetEnumerator();				
				int i=0;
				while(ie.MoveNext())
				{
					result[i]=Convert.ToInt32(ie.Current);
					i++;
				}
				Array.Sort(result);
				return result;
			}
			
			/// <summary>
			/// Renders records in numeric index order, each with the prefix fieldName.index., as in
			/// rows.0.acc=1.
			/// </summary>
			public string ToString(bool withExcluded)
			{
				StringBuilder sb=new StringBuilder(256);
				int[] keys = Keys();
				for(int i=0;i<keys.Length;i++)
				{
					string key=keys[i].ToString();
					StringBuilder prefix=new StringBuilder(256);
					prefix.Append(fieldName);
					prefix.Append('.');
					prefix.Append(key);
					prefix.Append('.');
					Content item=Get(key);
					sb.Append(item.ToString(prefix.ToString(),withExcluded));
				}
				return sb.ToString();
			}
		}
	}
}
