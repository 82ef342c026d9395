/*
 * Keeps cache entries keyed by string together with a running total of their files' sizes in
 * bytes, so a caller can compare the total with a limit without walking the table. The indexer and
 * Remove change the total by the FileInfo.Length of the entry going in or out.
 */
using System.Collections;
using System.IO;

namespace Garrevik.Handy.Service {
    public class FileInfoTable {
        /// <summary>
        /// Sum of FileInfo.Length over all stored entries that have a file, in bytes.
        /// </summary>
        private long size;
        private Hashtable table;

        public FileInfoTable() {
            table = new Hashtable();
            size = 0;
        }

        public FileInfoItem this[string key] {
            get {
                return (FileInfoItem) table[key];
            }
            set {
                FileInfoItem itemOld = (FileInfoItem) table[key];
                if (itemOld != null && itemOld.file != null) {
                    size -= itemOld.file.Length;
                }
                // The old entry's length leaves and the new one's enters: replacing a 100-byte
                // file with a 300-byte one raises the total by 200. value and its file must be
                // non-null.
                size += value.file.Length;
                table[key] = value;
            }
        }

        public void Remove(string key) {
            FileInfoItem item = (FileInfoItem) table[key];
            if (item != null && item.file != null) {
                size -= item.file.Length;
            }
            table.Remove(key);
        }

        public long Size {
            get { return size; }
        }

        public ICollection Keys {
            get { return table.Keys; }
        }
    }
    
    /// <summary>
    /// previous and next are set by LRUCache's list operations.
    /// </summary>
    public class FileInfoItem {
        public string key;
        public System.IO.FileInfo file;
        public FileInfoItem previous;
        public FileInfoItem next;

        public FileInfoItem() {}
        public FileInfoItem(string key, System.IO.FileInfo file) {
            this.key = key;
            this.file = file;
        }
    }
}
