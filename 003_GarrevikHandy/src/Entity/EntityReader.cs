/*
 * Reads an uncompressed entity stream. It parses the header, then walks the elements in header
 * order, wrapping each in an ElementInputStream bounded by its declared size and decoding it by
 * type. Script modules are loaded straight into the shared interpreter. XML, XML references,
 * properties, images and debug info become item contents. Debug info is also gathered by source
 * name and copied into the interpreter's debug map after every element has been read. The result
 * is one EntityItem per element, in file order.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Drawing;

using Garrevik.Handy.Core;
using Garrevik.Handy.Lisp;
using Garrevik.Handy.Thesaurus;
using Garrevik.Handy.Util.Xml;
using Garrevik.Handy.Util;


namespace Garrevik.Handy.Entity
{
    public class EntityReader : IEntityReader
    {
        public EntityReader()
		{
		}

        #region IEntityReader Members

        public IList read(Stream stream)
        {
            ArrayList items = new ArrayList();
            EntityHeader header = new EntityHeader(stream);

            Hashtable debugInfo = new Hashtable();

            for (int i = 0, n = header.getStreamsCount(); i < n; i++)
            {
                StreamHeader sh = header.getStreamHeader(i);
                int type = sh.getType();
                string sourceFile = sh.getName();
                object o = null;
                // Elements lie back to back on the same stream, so each decoder has to consume its
                // whole element. Any bytes it leaves unread would be taken as the start of the
                // next element.
                Stream res = new ElementInputStream(stream, sh.getSize());

                switch (type)
                {
                    // The loaded module's result is not kept, so the item for a script module has
                    // null content, as does the item for a skipped class element.
                    case ResourceType.LISP_MODULE:
                        readLispModule(res, sourceFile);
                        break;
                    case ResourceType.XML:
                        o = readXML(res);
                        break;
                    case ResourceType.PROPERTIES:
                        o = readProperties(res);
                        break;
                    case ResourceType.REF_XML:
                        o = readXMLRef(res);
                        break;
                    case ResourceType.IMAGE:
                        o = readImage(res);
                        break;
                    case ResourceType.JAVA_CLASS:
                        skip(res);
                        break;
                    case ResourceType.LISP_DEBUG:
                        o = readLispDebugInfo(res);
                        // If two debug elements share a source name, only the later one ends up
                        // registered.
                        debugInfo[sourceFile] = o;
                        break;
                    default:
                        // An unknown type code aborts the whole read and the items collected so
                        // far are lost. Script modules already loaded stay in the interpreter.
                        throw new Exception("Unsupported resource type code: " + type);
                }
                EntityItem item = new EntityItem(type, sourceFile, o);
                items.Add(item);
            }
            registerLispDebugInfo(debugInfo);
            return items;
        }

        #endregion

        private static void skip(Stream stream)
        {
            int buflen = 8192;
            byte[] buffer = new byte[buflen];
            int length = buflen;
            do
            {
                // Each read asks for at most the previous count. For a 10000-byte element with
                // full reads, this gives 8192, then 1808, then 0.
                length = stream.Read(buffer, 0, length);
            } while (length > 0);
        }

        private static Object readXML(Stream stream)
        {
            using (StreamReader input = new StreamReader(stream, Encoding.GetEncoding(1251)))
            {
                XMLElement root = new XMLElement();
                root.parseFromReader(input);
                return root;
            }
        }

        private static Object readProperties(Stream stream)
        {
            return Properties.Load(stream);
        }

        private static Object readLispModule(Stream stream, String sourceFileName)
        {
            using (StreamReader input = new StreamReader(stream, Encoding.GetEncoding(1251)))
            {
                return Interpreter.getInstance().loadLibrary(sourceFileName, input);
            }
        }

        private static Object readXMLRef(Stream stream)
        {
            using (StreamReader input = new StreamReader(stream, Encoding.GetEncoding(1251)))
            {
                XMLElement xml = new XMLElement();
                xml.parseFromReader(input);
                return new Topic(xml);
            }
        }

        private static Object readImage(Stream stream)
        {
            MemoryStream buffer = new MemoryStream();
            int buflen = 8192;
            byte[] buf = new byte[buflen];
            int cnt = 0;
            do
            {
                // The first pass writes zero bytes, so each chunk is written on the pass after it
                // is read. The loop stops once Read returns 0.
                buffer.Write(buf, 0, cnt);
                cnt = stream.Read(buf, 0, buflen);
            } while (cnt > 0);

            buffer.Flush();
            // Rewound so the bitmap decodes from the start. The memory stream is not disposed,
            // because a GDI+ bitmap built from a stream needs that stream for its whole lifetime.
            buffer.Position = 0;
            return new Bitmap(buffer);
        }

        public static int readInt(Stream stream)
        {
            int ch1 = stream.ReadByte();
            int ch2 = stream.ReadByte();
            int ch3 = stream.ReadByte();
            int ch4 = stream.ReadByte();
            // A byte of -1 marks the end of the stream and makes the OR negative, so a short read
            // throws instead of producing a value.
            if ((ch1 | ch2 | ch3 | ch4) < 0)
                throw new IOException();
            // Big-endian: bytes 00 00 01 02 give 258.
            return ((ch1 << 24) + (ch2 << 16) + (ch3 << 8) + (ch4 << 0));

        }


        private static Object readLispDebugInfo(Stream stream)
        {
            return DebugInfo.readFromStream(stream);
        }

        private static void registerLispDebugInfo(Hashtable info)
        {
            IDictionaryEnumerator iter = info.GetEnumerator();
            while (iter.MoveNext())
            {
                String sourceFileName = (String)iter.Key;
                DebugInfo debugInfo = (DebugInfo)iter.Value;
                // Any existing entry for the same source name is replaced.
                Interpreter.sourceDebugMap[sourceFileName] = debugInfo;
            }
        }

    }


}
