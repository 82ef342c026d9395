/*
 * Adds the name before a rename to the change data, building the old full path like the new one by
 * adding a missing backslash to the directory before appending oldName.
 */
using System;

namespace Garrevik.Handy.IO
{
	public class RenamedEventArgs : FileSystemEventArgs
	{
		private string oldFullPath;
		private string oldName;
   
		public RenamedEventArgs(WatcherChangeTypes changeType,
			string directory, string name, string oldName)
			: base(changeType, directory, name) 
		{
			if (!directory.EndsWith("\\")) 
			{
				directory += "\\";
			}
			oldFullPath = directory + oldName;
			this.oldName = oldName;
		}

		public string OldFullPath 
		{
			get 
			{
				return oldFullPath;
			}
		}

		public string OldName 
		{
			get 
			{
				return oldName;
			}
		}
	}
}
