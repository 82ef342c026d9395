/*
 * Holds one history entry. The numeric state code, key id and sign level are returned as decimal
 * strings, while action time, subject name and description come back as stored.
 */
using System;

namespace Garrevik.Handy.Document
{
	public class HistoryItem
	{
		public string getStateCode() 
		{
			return Convert.ToString(stateCode);
		}

		public string getDescription() 
		{
			return description;
		}

		public string getKeyId() 
		{
			return keyId.ToString();
		}

		public string getActionTime()
		{
			return actionTime;
		}

		public string getSignLevel()
		{
			return Convert.ToString(signLevel);
		}

		public string getSubjectName()
		{
			return subjectName;
		}
	    
		private long keyId;
		private string actionTime;
		private int signLevel;
		private string subjectName;
		private int stateCode;
		private string description;
	}
}
