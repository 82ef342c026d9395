/*
 * Wraps a Content with the metadata a stored document carries: id, status and its description,
 * version, comment, history, signers and attachments. getType and getValidators delegate to the
 * content. The protected constructor leaves content null, so those calls throw until setContent is
 * called.
 */
using System;
using System.Collections;
using Garrevik.Handy.Util.Xml;

namespace Garrevik.Handy.Document
{
	public class Document
	{
		public Document(XMLElement xml) 
		{
			content = new Content(xml);
		}
		
		protected Document() 
		{
            
		}
		
		public string getId() 
		{
			return id;
		}

		public void setId(string id) 
		{
			this.id = id;
		}
		
		public string getType() 
		{
			return content.getType();
		}

		public string getStatus() 
		{
			return status;
		}

		/// <summary>
		/// null clears the status. Otherwise the string must parse as Int32: "12" is kept exactly
		/// as given, while "12a" or an overflowing number throws ArgumentException carrying the
		/// parse message.
		/// </summary>
		public void setStatus(string status) 
		{
			if(status!=null)
				try	
				{
					Convert.ToInt32(status);
				}
				catch(Exception e)
				{
					throw new ArgumentException(e.Message);
				}
			this.status=status;
		}
		public string getStatusDescription() 
		{
			return statusDescription;
		}

		public void setStatusDescription(string statusDescription) 
		{
			this.statusDescription = statusDescription;
		}

		public string getVersion() 
		{
			return version;
		}

		public void setVersion(string version) 
		{
			this.version = version;
		}
		public string getComment() 
		{
			return comment;
		}

		public void setComment(string comment) 
		{
			this.comment = comment;
		}

		public Content getContent() 
		{
			return content;
		}

		public void setContent(Content content) 
		{
			this.content = content;
		}
		
		public ArrayList getHistory() 
		{
			return history;
		}

		public void setHistory(ArrayList history) 
		{
			this.history = history;
		}
		
		public ArrayList getSigners() 
		{
			return signers;
		}

		/// <summary>
		/// Stores the list reference itself, so later changes made by the caller show through.
		/// </summary>
		public void setSigners(ArrayList signers) 
		{
			this.signers = signers;
		}
  
		public ArrayList getAttachments() 
		{
			return attachments;
		}

		public void setAttachments(ArrayList attachments)
		{
			this.attachments = attachments;
		}
		
		public Hashtable getValidators() 
		{
			return content.getValidators();
		}
  
		/// <summary>
		/// Backslash-escapes tab, newline, carriage return, form feed, double quote and backslash,
		/// so a"b becomes a\"b; a null str throws NullReferenceException.
		/// </summary>
		public string escSymbols(string str)
		{    
			System.Text.StringBuilder sb=new System.Text.StringBuilder(str.Length);
			for(int i=0;i<str.Length;i++)
			{
				char c=str[i];
				switch(c)
				{
					case '\t':sb.Append('\\').Append('t');break;
					case '\n':sb.Append('\\').Append('n');break;
					case '\r':sb.Append('\\').Append('r');break;
					case '\f':sb.Append('\\').Append('f');break;
					case '\"':sb.Append('\\').Append('\"');break;
					case '\\':sb.Append('\\').Append('\\');break;
					default:sb.Append(c);break;
				}
			}
			return sb.ToString();
		}

		private string id;
		private Content content;
		private string status;
		private string statusDescription;
		private string version;
		private string comment;
		private ArrayList history;
		private ArrayList signers;
		private ArrayList attachments; 
	}
}
