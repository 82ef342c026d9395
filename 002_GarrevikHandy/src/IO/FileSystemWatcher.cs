/*
 * Watches a folder for changes to the files that match a filter, handing the watching on to
 * System.IO.FileSystemWatcher and raising its events with this namespace's event data.
 */
using System;

namespace Garrevik.Handy.IO
{
	[Flags]
	public enum WatcherChangeTypes
	{
		Created = 1,
		Deleted = 2,
		Changed = 4,
		Renamed = 8,
		All = Created | Deleted | Changed | Renamed
	}

	public delegate void FileSystemEventHandler(object sender, FileSystemEventArgs e);

	public class FileSystemWatcher
	{
		private readonly System.IO.FileSystemWatcher watcher;

		public event FileSystemEventHandler Changed;

		public FileSystemWatcher(string path, string filter)
		{
			watcher = new System.IO.FileSystemWatcher(path, filter);
			watcher.Changed += new System.IO.FileSystemEventHandler(onChanged);
		}

		public bool EnableRaisingEvents
		{
			get { return watcher.EnableRaisingEvents; }
			set { watcher.EnableRaisingEvents = value; }
		}

		private void onChanged(object sender, System.IO.FileSystemEventArgs e)
		{
			FileSystemEventHandler handler = Changed;
			if (handler != null)
				handler(this, new FileSystemEventArgs((WatcherChangeTypes)e.ChangeType,
					System.IO.Path.GetDirectoryName(e.FullPath), e.Name));
		}
	}
}
