/*
 * Holds a response made of consecutive key-value blocks read by ContentUtils: the first block is
 * the header and every later block is one item. parseFrom builds the object from a reader, and
 * writeTo emits the header and then the items in the same order, so a written list can be parsed
 * back.
 */
using System;
using System.Collections;
using System.IO;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Core
{
	public class ContentList
	{
		Hashtable htHeader = new Hashtable();
		ArrayList vItems = new ArrayList();

		/// <summary>
		/// возвращает информацию из заголовка head
		/// </summary>
		public Hashtable getHeader()
		{
			return htHeader;
		}

		/// <summary>
		/// возвращает коллекцию строк из контента
		/// </summary>
		public ArrayList getItems()
		{
			return vItems;
		}

		/// <summary>
		/// статический конструктор, создающий объект из входящего потока
		/// </summary>
		/// <param name="reader">Входящий поток</param>
		public static ContentList parseFrom(StreamReader reader)
		{
			ContentList clist = new ContentList();
			clist.parseFromReader(reader);
			return clist;
		}
		
		/// <summary>
		/// Запись в выходной поток
		/// </summary>
		/// <param name="writer">Выходной поток</param>
		public void writeTo(StreamWriter writer)
		{
			ContentUtils.writeTo(writer, htHeader);
			
			IEnumerator e = vItems.GetEnumerator();
			while (e.MoveNext())
			{
				Hashtable o = (Hashtable)e.Current;
				ContentUtils.writeTo(writer, o);
			}
		}

		/// <summary>
		/// считывает данные из входного потока
		/// </summary>
		/// <param name="r">Входной поток</param>
		private void parseFromReader(StreamReader r)
		{
			Hashtable h = null;

			// Reads blocks until ContentUtils returns an empty one, and the first block becomes
			// the header. Hashtable.Equals compares references, so the check keeps only that first
			// block out of the items. An empty stream leaves an empty header and no items.
			while (true)
			{
				if (h == null)
				{
					h = htHeader = ContentUtils.readContent(r);
				}
				else
				{
					h = ContentUtils.readContent(r);
				}

				if (h.Count == 0) return;

				if (!h.Equals(htHeader))
				{
					vItems.Add(h);
				}
			}
		}
	}
}
