/*
 * Tracks cached files in least-recently-used order and deletes the oldest from disk when the total
 * size passes MaxSize. FileInfoTable gives lookup by key and the byte total. A doubly linked list
 * between two sentinel items gives the order, with the most recent item right after fileStart. Get
 * and Put move an entry to the head, and eviction takes from just before fileEnd.
 */
using System;
using System.IO;
using System.Collections;

using Garrevik.Handy.Util;
using Garrevik.Handy.Service;

namespace Garrevik.Handy.Service {

    public class LRUCache {

        FileInfoTable fileTable = new FileInfoTable();
        /// <summary>
        /// Sentinels hold no file: fileStart.next is the most recent item and fileEnd.previous the
        /// least recent; the list is empty when they point at each other.
        /// </summary>
        FileInfoItem fileStart = new FileInfoItem(), fileEnd = new FileInfoItem();
        private object fileListLock = new object();
        private long fileTableMaxSize;
        
        public LRUCache (FileInfo[] files) {
            // No limit applies while loading, so no existing file is evicted here; MaxSize is set
            // afterwards.
            this.fileTableMaxSize = Int64.MaxValue;
            
            fileStart.next = fileEnd;
            fileEnd.previous = fileStart;
            if (files != null) {
                // Sorted with the oldest access first; each Put inserts at the head, so the most
                // recently accessed file ends up first. Keys are bare file names.
                Array.Sort(files, 0, files.Length, new FileInfoComparer());
                for (int i = 0; i < files.Length; i++) {
                    FileInfo file = files[i];
                    string key = file.Name;
                    Put(key, file);
                }
            }
        }

        public FileInfo Get(string key) {

            FileInfoItem fileInfo = fileTable[key];
            if (fileInfo == null) {
                return null;
            }

            if (fileInfo != fileStart.next) {
                moveToHead(fileInfo);
            }
            return fileInfo.file;
        }

        public void Put(string key, FileInfo file) {
            FileInfoItem fileInfo = fileTable[key];
            if (fileInfo != null) {
                // the table counts the file written now, not the one it replaces
                fileTable.Remove(key);
                // Remove subtracts the old cached Length before Refresh reloads it, so even when
                // the same FileInfo object is passed again, the old size leaves and the new size
                // enters.
                file.Refresh();
                fileInfo.file = file;
                fileTable[key] = fileInfo;
                moveToHead(fileInfo);
            }
            else {
                // The check uses the total before the new file. With MaxSize 1000 and 900 bytes
                // held, a 500-byte Put evicts nothing and leaves 1400; the next new Put frees at
                // least 400. A total equal to MaxSize passes 0, which evicts nothing.
                if (fileTable.Size >= fileTableMaxSize) {
                    freeSpace(fileTable.Size - fileTableMaxSize);
                }
                fileInfo = new FileInfoItem(key, file);
                insertHead(fileInfo);
                fileTable[key] = fileInfo;
            }
        }

        /// <summary>
        /// Removes the tail item, deletes its file, recomputes the excess and repeats until the
        /// total is within MaxSize.
        /// </summary>
        private void freeSpace(long size) {
            if (size > 0) {
                FileInfoItem oldest = fileEnd.previous;
				Util.Logger.Info("removing " + oldest.key); 
                fileTable.Remove(oldest.key);
                removeItem(oldest);
                freeSpace(fileTable.Size - fileTableMaxSize);
            }
        }

        public void Remove(string key) {
            FileInfoItem fileInfo = fileTable[key];
            if (fileInfo != null) {
                fileTable.Remove(key);
                removeItem(fileInfo);
            }
        }

        public void Clear() {
            // Keys are copied to an array first because Remove changes the Hashtable, which would
            // break enumeration of its live key collection.
            var keys = fileTable.Keys;
            var keysArr = new Object[keys.Count];
            keys.CopyTo(keysArr, 0);
            for(int i = 0; i < keysArr.Length; i++) 
            {
                string key = (string) keysArr[i];
                this.Remove(key);
            }

        }

        public long Size { get { return this.fileTable.Size; } }

        public long MaxSize { 
            get { return this.fileTableMaxSize; }
            set { this.fileTableMaxSize = value; }
        }

        ///////////////////////////////////////////////
        private void removeItem(FileInfoItem item) {
            lock (fileListLock) {
                item.previous.next = item.next;
                item.next.previous = item.previous;
                // Taking an item out of the list also deletes its file from disk.
                item.file.Delete();
            }
        }

        private void insertHead(FileInfoItem item) {
            lock (fileListLock) {
                item.previous = fileStart;
                item.next = fileStart.next;
                fileStart.next.previous = item;
                fileStart.next = item;
            }
        }

        private void moveToHead(FileInfoItem item) {
            lock (fileListLock) {
                item.previous.next = item.next;
                item.next.previous = item.previous;
                
                item.previous = fileStart;
                item.next = fileStart.next;
                fileStart.next.previous = item;
                fileStart.next = item;
            }
        }
        

        /// <summary>
        /// Orders by ascending last access time; Math.Sign turns the long tick difference into -1,
        /// 0 or 1 with no int overflow.
        /// </summary>
        private class FileInfoComparer : IComparer {
            public int Compare(Object x, Object y) {
                long tx = ((System.IO.FileInfo) x).LastAccessTime.Ticks;
                long ty = ((System.IO.FileInfo) y).LastAccessTime.Ticks;
                return Math.Sign(tx - ty);
            }
        }
    }

}
