/*
 * Turns entity files into thesaurus topics, taking them either from embedded gzip resources or
 * from the server through a GET_RESOURCE request. Both paths end in CreateTopics, which keeps the
 * XML, XML-reference and image items and wraps them in a Topic named after the module. That topic
 * is registered under "resources" only when it has any items. A missing resource or a nonzero
 * server status gives null instead of a topic.
 */
using System.Collections;
using System.IO;
using System.Text;
using System.Drawing;

using Garrevik.Handy.Resources;
using Garrevik.Handy.Service;
using Garrevik.Handy.Thesaurus;
using Garrevik.Handy.Util;
using ICSharpCode.SharpZipLib.GZip;
using Garrevik.Handy.Util.Xml;


namespace Garrevik.Handy.Entity
{
    /// <summary>
    /// Класс инкапусулирующий функции работы с сущностями.
    /// </summary>
    public class EntityLoader
	{

        public static Topic LoadServerEntity(string moduleName)
        {
            return LoadServerEntity(moduleName, null);
        }

		/// <summary>
		/// Метод загружает сущность с сервера.
		/// </summary>
		/// <param name="moduleName">Имя загружаемого элемента сущности.</param>
        /// <param name="url">Адрес, передаваемый в запросе ресурса.</param>
		/// <returns>Тематика.</returns>
		public static Topic LoadServerEntity(string moduleName, string url)
		{
			Hashtable parameters = new Hashtable();
			// The server identifies the resource as "entity/" plus the module name, for example
			// "entity/init". The URL entry is sent even when it is null.
			parameters["RID"] = "entity/" + moduleName;
            parameters["URL"] = url;

			Request request = new Request("GET_RESOURCE", parameters, null);
            Response response = IBTPClient.getInstance().doRequest(request);
			string statusCode = response.getResponseCode();
			// Status "0" is the only one treated as success. Its data is cast to a list whose
			// elements CreateTopics then reads as EntityItem objects.
			if (statusCode == "0")
			{
				ArrayList items = (ArrayList) response.getData();
				return CreateTopics(moduleName, items);
			}
            return null;
		}


        public static Topic LoadEntity(string clnName, string moduleName, string localeName)
        {
            string entityFileName = CreateResName(clnName, moduleName, localeName);
            // If no resource exists for client "phandy", the same module is looked up under
            // "handy" instead. Other client names get no fallback.
            if (!ResourceLoader.ContainsResource(entityFileName))
                if (clnName == "phandy")
                    entityFileName = CreateResName("handy", moduleName, localeName);
            if (ResourceLoader.ContainsResource(entityFileName))
            {
                ArrayList items;
                using (Stream stream = new GZipInputStream(ResourceLoader.load(entityFileName)))
                {
                    using (StreamReader input = new StreamReader(stream, Encoding.GetEncoding(1251)))
                    {
                        EntityReader r = new EntityReader();
                        // The StreamReader is used here only to reach the gzip stream through
                        // BaseStream, so decoding is left to EntityReader. Disposing the reader
                        // closes the gzip stream as well.
                        items = (ArrayList) r.read(input.BaseStream);
                    }
                }
                
                return CreateTopics(moduleName, items);
            }
            else
                return null;
        }

        private static string CreateResName(string clnName, string moduleName, string localeName)
        {
            // Example: ("handy", "common", "ru_RU") gives "handy_common_ru_RU.res".
            return clnName + "_" + moduleName + "_" + localeName + ".res";
        }


        private static Topic CreateTopics(string moduleName, ArrayList items)
        {
            Hashtable resources = new Hashtable();

            // Items of other types, such as script modules, are skipped. Hashtable.Add throws if
            // two kept items share a name.
            foreach (EntityItem item in items)
            {
                string name = item.ItemName;
                switch (item.ItemTypeID)
                {
                    case ResourceType.XML:
                        resources.Add(name, (XMLElement)item.ItemContent);
                        break;
                    case ResourceType.REF_XML:
                        resources.Add(name, (Topic)item.ItemContent);                       
                        break;
                    case ResourceType.IMAGE:
                        resources.Add(name, (Bitmap)item.ItemContent);
                        break;
                }
            }

            ThesaurusManager tm = ThesaurusManager.getInstance();
            Topic t = new Topic(moduleName, resources);
            // A topic with no resources is still returned but is not appended to the thesaurus.
            if (resources.Count != 0)
                tm.appendTopic("resources", t);

            return t;
        }
	}
}
