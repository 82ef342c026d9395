/*
 * The entity packer: turns a folder of entity sources into the gzipped stream that 003 src/Entity
 * reads (EntityHeader, StreamHeader, ResourceType). The bank stand-in serves what it packs for
 * GET_RESOURCE entity/NAME; the build runs it as `mono BankServer.exe pack <folder> <out.res>` to
 * make the resources assembly's .res entities.
 *
 * Stream (big-endian): int magic 0x45545459, encoding name + 0, ushort stream count, then per stream
 * int offset (from the stream's start), int size, byte type, name + 0; then the streams in that order.
 * Files, taken in ordinal order of their paths under the folder ('/' separated):
 *   *.lisp                 lisp module (0), named by its path ("init.lisp")
 *   ref/**.xml             ref-xml topic (4), named by its path without extension ("ref/account_type")
 *   other *.xml            xml (1), named by its path without extension ("doc/payment")
 *   *.properties           properties (2), path without extension
 *   *.png .gif .jpg .jpeg .bmp   image (5), path without extension ("logo", "logo_hires")
 * Other files are left out (and logged). Text is stored in code page 1251 (UTF-8 sources converted).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BankServer
{
	public static class EntityPacker
	{
		public const int MAGIC = 0x45545459;
		public const string ENCODING = "windows-1251";
		public const int LISP_MODULE = 0, XML = 1, PROPERTIES = 2, REF_XML = 4, IMAGE = 5;

		public static void packTo(string folder, string outFile)
		{
			byte[] res = Utils.gzip(pack(folder));
			string dir = Path.GetDirectoryName(Path.GetFullPath(outFile));
			Directory.CreateDirectory(dir);
			File.WriteAllBytes(outFile, res);
			Log.info("packed " + folder + " into " + outFile + " (" + res.Length + " bytes)");
		}

		/// <summary>Returns the entity stream of the folder (not yet gzipped).</summary>
		public static byte[] pack(string folder)
		{
			string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			List<string> paths = new List<string>();
			foreach (string f in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
				paths.Add(f.Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/'));
			paths.Sort(StringComparer.Ordinal);

			List<int> types = new List<int>();
			List<string> names = new List<string>();
			List<byte[]> data = new List<byte[]>();
			foreach (string p in paths)
			{
				string ext = Path.GetExtension(p).ToLowerInvariant();
				string bare = p.Substring(0, p.Length - ext.Length);
				int type;
				if (ext == ".lisp") { type = LISP_MODULE; bare = p; }
				else if (ext == ".xml") type = p.StartsWith("ref/") ? REF_XML : XML;
				else if (ext == ".properties") type = PROPERTIES;
				else if (ext == ".png" || ext == ".gif" || ext == ".jpg" || ext == ".jpeg" || ext == ".bmp") type = IMAGE;
				else
				{
					Log.info("  left out " + p);
					continue;
				}
				foreach (char c in bare)
					if (c < ' ' || c > '~')
						throw new ArgumentException("entity item names must be ASCII: " + p);
				byte[] b = File.ReadAllBytes(root + p);
				types.Add(type);
				names.Add(bare);
				data.Add(type == IMAGE ? b : Utils.toEntityText(b));
			}
			if (types.Count > 0xFFFF)
				throw new ArgumentException("too many files: " + types.Count);

			int offset = 4 + ENCODING.Length + 1 + 2;
			foreach (string n in names)
				offset += 4 + 4 + 1 + n.Length + 1;
			MemoryStream m = new MemoryStream();
			writeInt(m, MAGIC);
			writeString(m, ENCODING);
			m.WriteByte((byte) (types.Count >> 8));
			m.WriteByte((byte) types.Count);
			for (int i = 0; i < types.Count; i++)
			{
				writeInt(m, offset);
				writeInt(m, data[i].Length);
				m.WriteByte((byte) types[i]);
				writeString(m, names[i]);
				offset += data[i].Length;
				Log.info("  " + new string[] { "lisp-module", "xml", "properties", "", "ref-xml", "image" }[types[i]] + " " + names[i] + " (" + data[i].Length + " bytes)");
			}
			foreach (byte[] b in data)
				m.Write(b, 0, b.Length);
			return m.ToArray();
		}

		static void writeInt(Stream s, int v)
		{
			s.WriteByte((byte) (v >> 24));
			s.WriteByte((byte) (v >> 16));
			s.WriteByte((byte) (v >> 8));
			s.WriteByte((byte) v);
		}

		static void writeString(Stream s, string v)
		{
			byte[] b = Encoding.ASCII.GetBytes(v);
			s.Write(b, 0, b.Length);
			s.WriteByte(0);
		}
	}
}
