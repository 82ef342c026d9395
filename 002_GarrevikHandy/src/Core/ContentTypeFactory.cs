/*
 * Converts server responses into objects according to their content type, and writes objects back
 * onto a stream. objectFromStream sends "entity" to the pluggable EntityReader and every "doc/"
 * type to attachFromStream. Everything else goes through a code page 1251 reader to
 * objectFromReader, which picks a parser by exact type name. Most formats are sequences of
 * key-value blocks read with ContentUtils.readContent, where an empty block marks the end.
 * objectToStream chooses a writer from the object's runtime type and flushes without closing the
 * target stream.
 */
using System;
using System.Collections;
using Garrevik.Handy.Document;
using Garrevik.Handy.Util.Xml;
using Garrevik.Handy.Net.Protocol;
using Garrevik.Handy.Thesaurus;
using System.IO;
using Garrevik.Handy.Util;
using Entity=Garrevik.Handy.Entities.Entity;
using System.Text;

namespace Garrevik.Handy.Core
{
    public class ContentTypeFactory
    {
        /// <summary>
        /// Static and shared by all callers. It must be assigned before an "entity" response
        /// arrives; otherwise such a response yields null.
        /// </summary>
        private static IEntityReader entityReader;
        public static IEntityReader EntityReader {get { return entityReader; } set { entityReader = value;}}
        #region Public Methods

        public static object objectFromStream(String contentType, Stream stream, IBTPConnection conn)
        {
            // A missing content type yields an empty string, not null.
            if (contentType == null)
            {
                return "";
            }

            if (contentType == "entity")
            {
                if (entityReader == null)
                    return null;
                return entityReader.read(stream);
            }

            if (contentType.StartsWith("doc/"))
            {
                return attachFromStream(contentType, stream, conn);
            }

            // Byte-order-mark detection is off, so text is always decoded with code page 1251.
            StreamReader reader = new StreamReader(stream, System.Text.Encoding.GetEncoding(1251), false);
            return objectFromReader(contentType, reader);
        }

        /// <summary>
        /// Type names are compared case-sensitively, and an unknown name throws ArgumentException.
        /// "raw-doc" returns only the first block as a Hashtable and leaves the rest of the reader
        /// unread.
        /// </summary>
        public static object objectFromReader(String contentType, StreamReader reader)
        {
            if (contentType == "xml")
            {
                return xmlFromStream(reader);
            }
            if (contentType == "document")
            {
                return docFromStream(reader);
            }
            if (contentType == "list")
            {
                return listFromStream(reader);
            }
            if (contentType == "raw-doc")
            {
                return ContentUtils.readContent(reader);
            }
            if (contentType == "text/plain")
            {
                return readText(reader);
            }
            if (contentType == "multi-response")
            {
                return readMultiResponse(reader);
            }
            if (contentType == "ref-list")
            {
                return refListFromStream(reader);
            }
            throw new ArgumentException("Content-Type " + contentType + " not supported !");
        }
        private static object listFromStream(StreamReader In)
        {
            return ContentList.parseFrom(In);
        }

        private static object xmlFromStream(StreamReader reader)
        {
            XMLElement xml = new XMLElement();
            xml.parseFromReader(reader);
            return xml;
        }

        /// <summary>
        /// The first block is the document header: CT names the form, and ID, V, ST, M, SIGNS and C
        /// fill the document fields. CT without its first four characters selects the thesaurus
        /// topic, and the full CT selects the form item in it; CT "doc/x" gives topic "resources:x"
        /// and item "doc/x". The content body follows the header.
        /// </summary>
        private static object docFromStream(StreamReader In)
        {
            Hashtable h = ContentUtils.readContent(In);
            String contentType = (String)h["CT"];
            Topic topic = ThesaurusManager.getInstance().getTopic("resources:" + contentType.Substring(4));
            XMLElement xml = (XMLElement)topic.getItem(contentType);

            Document.Document d = new Document.Document(xml);
            d.setId((String)h["ID"]);
            d.setVersion((String)h["V"]);
            d.setStatus((String)h["ST"]);
            d.setStatusDescription((String)h["M"]);
            d.setSigners(ContentUtils.parseSigners((String)h["SIGNS"]));
            d.setComment((String)h["C"]);

            d.getContent().parseFrom(In);

            // После парсинга содержимого документа
            // читаем заголовок следующего контента.
            Hashtable nextHeader = ContentUtils.readContent(In);
            // Если после документа идет описание вложения,
            // то далее следует само вложение
            if ( "doc/attach".Equals(nextHeader["CT"]) )
            {
                // дальше идет вложение в виде xml-документа,
                // читаем все документы, пока не встретим пустое вложение
                ArrayList attachList = new ArrayList();
                // Attachment blocks are collected until an empty block. The header read just
                // before this loop is consumed even when it is not an attachment header.
                for ( Hashtable attach = ContentUtils.readContent(In); attach.Count != 0; attach = ContentUtils.readContent(In) ) 
                {
                    attachList.Add(attach);
                }
                d.setAttachments(attachList);
            }
            return d;
        }

        private static String readText(StreamReader reader)
        {
            return reader.ReadToEnd();
        }

        /// <summary>
        /// The first block is a status. Any code other than "0", including a missing one, throws an
        /// Exception carrying msg. The second block is the result, with its SGS signer string
        /// replaced by the parsed signers.
        /// </summary>
        private static Hashtable readMultiResponse(StreamReader reader)
        {
            Hashtable status = ContentUtils.readContent(reader);
            if (((String)status["code"]) != "0")
            {
                throw new Exception(((String)status["msg"]));
            }
            Hashtable result = ContentUtils.readContent(reader);
            if (result["SGS"] != null)
            {
                result["SGS"] = ContentUtils.parseSigners((String)result["SGS"]);
            }
            return result;
        }
#endregion

        /// <summary>
        /// Запись объекта в выходной поток
        /// </summary>
        /// <param name="obj">Сохраняемый объект</param>
        /// <param name="w">Выходной поток</param>
        public static void objectToStream(object obj, Stream w)
        {
            // Type checks run in this order and the first match wins; an object of any other type
            // writes nothing. Each text branch wraps w in a code page 1251 writer and flushes it
            // without disposing it, so w stays open for the caller.
            if (obj is Content)
            {
                StreamWriter sw = new StreamWriter(w, System.Text.Encoding.GetEncoding(1251));
                ((Content)obj).writeTo(sw);
                sw.Flush();
            }
            else if (obj is ArrayList)
            {
                ArrayList v = (ArrayList)obj;
                StreamWriter sw = new StreamWriter(w, System.Text.Encoding.GetEncoding(1251));
                for (int i = 0; i < v.Count; i++)
                {
                    ContentUtils.writeTo(sw, (Hashtable)v[i]);
                }
                sw.Flush();
            }
            else if (obj is Hashtable)
            {
                StreamWriter sw = new StreamWriter(w, System.Text.Encoding.GetEncoding(1251));
                ContentUtils.writeTo(sw, (Hashtable)obj);
                sw.Flush();
            }
            else if (obj is XMLElement)
            {
                StreamWriter sw = new StreamWriter(w, System.Text.Encoding.GetEncoding(1251));
                ((XMLElement)obj).write(sw);
                sw.Flush();
            }
            else if (obj is Document.Document)
            {
                Document.Document doc = (Document.Document)obj;
                // Writes the same header keys that docFromStream reads, followed by the content.
                // CT is taken from the content's type, and attachments are not written.
                Hashtable header = new Hashtable();
                Content c = doc.getContent();
                header["CT"] = doc.getContent().getType();
                header["ID"] = doc.getId();
                header["V"] = doc.getVersion();
                header["ST"] = doc.getStatus();
                header["M"] = doc.getStatusDescription();
                header["SIGNS"] = ContentUtils.formatSigners(doc.getSigners());
                header["C"] = doc.getComment();
                StreamWriter sw = new StreamWriter(w, System.Text.Encoding.GetEncoding(1251));
                ContentUtils.writeTo(sw, header);
                c.writeTo(sw);
                sw.Flush();
            }
            else if (obj is ContentList)
            {
                StreamWriter sw = new StreamWriter(w, System.Text.Encoding.GetEncoding(1251));
                ((ContentList)obj).writeTo(sw);
                sw.Flush();
            }
            else if (obj is byte[])
            {
                byte[] buff = (byte[])obj;
                w.Write(buff, 0, buff.Length);
            }
        }

        /// <summary>
        /// The first block is read only to detect an empty response and is then discarded. Later
        /// blocks are stored under the keys "0", "1" and so on, in arrival order, until an empty
        /// block.
        /// </summary>
        private static object refListFromStream(StreamReader reader)
        {
            Hashtable list = new Hashtable();
            Hashtable first = ContentUtils.readContent(reader);
            if (first.Count == 0)
            {
                return list; // вернем пустой список документов, если ни одного документа не пришло
            }
            int cnt = 0;
            while (true)
            {
                Hashtable h = ContentUtils.readContent(reader);
                if (h.Count == 0) break;
                list[cnt.ToString()] = h;
                cnt++;
            }
            return list;
        }

        /// <summary>
        /// Uses the same form lookup as docFromStream but keys it by the content type itself, so
        /// "doc/x" gives topic "resources:x". Parses a bare Content with no document header.
        /// </summary>
        private static object rawDocFromStream(String contentType, Stream stream)
        {
            StreamReader reader = new StreamReader(stream, System.Text.Encoding.GetEncoding(1251), false);
            Topic topic = ThesaurusManager.getInstance().getTopic("resources:" + contentType.Substring(4));
            XMLElement xml = (XMLElement)topic.getItem(contentType);
            Content c = new Content(xml);
            c.parseFrom(reader);
            return c;
        }

        /// <summary>
        /// Copies the whole stream into memory in 256-byte chunks and closes the source stream
        /// before returning the bytes.
        /// </summary>
        private static object rawFromStream(Stream stream)
        {
            int size = 256;
            byte[] buff = new byte[size];

            MemoryStream ms = new MemoryStream();
            int count;
            while ((count = stream.Read(buff, 0, buff.Length)) > 0)
            {
                ms.Write(buff, 0, count);
            }
            stream.Close();
            return ms.ToArray();
        }
        /// <summary>
        /// The connection's request properties choose the result. With DOCUMENT set, the body is
        /// parsed as Content. Without FILE, a "doc/attach" body is returned as raw bytes and any
        /// other doc/ type as its encoded content minus excluded fields. With FILE set, the body is
        /// streamed into that path, overwriting an existing file, and a FileInfo for it is
        /// returned. conn is dereferenced, so it must be non-null for doc/ types.
        /// </summary>
        public static object attachFromStream(String contentType, Stream stream, IBTPConnection conn)
        {
            if (conn.getRequestProperty("DOCUMENT") != null)
            {
                return rawDocFromStream(contentType, stream);
            }

            if (conn.getRequestProperty("FILE") == null)
            {
                if (contentType.Equals("doc/attach"))
                {
                    return rawFromStream(stream);
                }
                Content content = (Content)rawDocFromStream(contentType, stream);
                return content.getEncodedWithExcludedFields();
            }
            else
            {
                int size = 256;
                byte[] buff = new byte[size];
                using (FileStream file = new FileStream(conn.getRequestProperty("FILE"), FileMode.Create))
                {
                    int count;
                    while ((count = stream.Read(buff, 0, buff.Length)) > 0)
                    {
                        file.Write(buff, 0, count);
                        // Flushes after every chunk, so bytes already received are written to the
                        // file before the next read.
                        file.Flush();
                    }
                }
                return new FileInfo(conn.getRequestProperty("FILE"));
            }
        }
    }
}
