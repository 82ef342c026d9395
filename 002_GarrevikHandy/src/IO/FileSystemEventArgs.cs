/*
 * Carries the change type, file name and full path of a file-system change event; the constructor
 * adds a missing trailing backslash to the directory, so C:\data and a.txt give C:\data\a.txt.
 */
using System;

namespace Garrevik.Handy.IO
{
	public class FileSystemEventArgs
	{
		private string fullPath = "";
		private string name = "";
		internal WatcherChangeTypes changeType = WatcherChangeTypes.All;

		public FileSystemEventArgs(WatcherChangeTypes changeType, string directory, string name)
		{	
			this.changeType = changeType;
			this.name       = name;
			if (!directory.EndsWith("\\")) 
			{
				directory += "\\";
			}
			fullPath = directory + name;
		}
	
        public WatcherChangeTypes ChangeType 
		{
			get 
			{
				return changeType;
			}
		}
	
        public string FullPath 
		{
			get 
			{
				return fullPath;
			}
		}

        public string Name 
		{
			get 
			{
				return name;
			}
		}
	}
}
