/*
 * A tree node: a name plus a Hashtable that holds plain attribute values and child Topics side by
 * side, each stored under its name. Trees are built with addItem and addTopic or from an
 * XMLElement, and toXMLElement writes them back. Lookups take colon-separated paths, where each
 * step is a child name, "*" for any child, or "*[attr=value]" for a child whose attribute matches.
 * getChild resolves one step to a single topic; getChildren resolves it to every match. The list
 * queries walk to a parent, collect its matching children, optionally sort them by one attribute,
 * and copy chosen attributes into one Hashtable per topic.
 */
namespace Garrevik.Handy.Thesaurus
{
    using System;
    using System.Collections;
    using Garrevik.Handy.Util;
    using Garrevik.Handy.Util.Xml;

    /// <summary>
    /// Смысловая единица. Авторы таксономии решили, что такой частью может являться любой тип данных. Топик хранит в себе Hashtable, что соответствует логической структуре, когда все смысловые единицы могут иметь однотипный произвольный набор атрибутов.
    /// </summary>
    public class Topic
    {
        /// <summary>
        /// Wildcard for any child topic; also the prefix of "*[attr=value]" filters.
        /// </summary>
        public const String ANY = "*";

        private String name;
        /// <summary>
        /// Attributes and child topics share this table. A child stored under the same key as an
        /// attribute replaces it, and the reverse is also true.
        /// </summary>
        private Hashtable content;

        public Topic(String name) : this(name, new Hashtable())
        {
        }


        // path to cell
        private String path = "";


        public Topic(String name, Hashtable content)
        {
            this.name = name;
            this.content = content;
        }


        /// <summary>
        /// The element's attributes become content, and each child element becomes a sub-topic,
        /// built recursively.
        /// </summary>
        public Topic(XMLElement xml)
        {
            // The topic name comes from the id attribute, falling back to the name attribute and
            // then to the element name.
            String idValue = xml.getStringAttribute("id", xml.getStringAttribute("name"));
            name = idValue != null ? idValue : xml.getName();

            content = new Hashtable();

            // All attributes are copied, id and name included, so toXMLElement writes them back
            // out.
            foreach (String key in xml.attributes.Keys)
            {
                content[key] = xml.getAttribute(key);
            }

            // Child elements with the same resulting name overwrite each other: the last one wins.
            foreach (XMLElement subxml in xml.children)
            {
                Topic subTopic = new Topic(subxml);
                addItem(subTopic.getName(), subTopic);
            }
        }


        /// <summary>
        /// Topic values become child elements, found recursively, and every other value becomes an
        /// attribute. The element is named after the topic.
        /// </summary>
        public XMLElement toXMLElement()
        {
            XMLElement xml = new XMLElement();
            xml.setName(name);

            Object item;
            foreach (Object key in content.Keys)
            {
                item = content[key];
                if (item is Topic)
                {
                    xml.addChild(((Topic)item).toXMLElement());
                }
                else
                {
                    xml.setAttribute(key.ToString(), item);
                }
            }

            return xml;
        }


        public String getName()
        {
            return name;
        }


        /// <summary>
        /// Setting Name changes neither the key under which a parent stores this topic nor its
        /// path.
        /// </summary>
        public String Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }


        public Object getItem(String itemName)
        {
            return content[itemName];
        }


        /// <summary>
        /// A child's path is fixed when it is inserted, as the parent's path plus ":" plus the key.
        /// Under the root this gives ":a", then ":a:b". It is not updated if the parent is attached
        /// somewhere later, so children of a topic built from XML keep paths such as ":child".
        /// </summary>
        public void addItem(String itemName, Object value)
        {
            if (value is Topic)
            {
                ((Topic)value).path = path + ":" + itemName;
            }
            content[itemName] = value;
        }


        public void addTopic(Topic topic)
        {
            addItem(topic.getName(), topic);
        }


        public Hashtable getContent()
        {
            return content;
        }


        public String getPath()
        {
            return path;
        }


        /// <summary>
        /// Removing a key that is not present leaves the table unchanged, as Hashtable.Remove does.
        /// </summary>
        public void removeItem(String itemName)
        {
            content.Remove(itemName);
        }

        /// <summary>
        /// Resolves each segment with getChild, so wildcards and filters take the first match.
        /// Returns null as soon as a step is missing, and returns this topic for an empty path.
        /// </summary>
        public Topic getTopic(String path)
        {
            StringTokenizer st = new StringTokenizer(path, ":");
            Topic currentTopic = this;
            while (st.hasMoreTokens())
            {
                String token = st.nextToken();
                currentTopic = currentTopic.getChild(token);
                if (currentTopic == null)
                {
                    return null;
                }
            }
            return currentTopic;
        }

        /// <summary>
        /// The path must resolve; a null topic makes this call throw.
        /// </summary>
        public Object getTopicItem(String path, String field)
        {
            return getTopic(path).getItem(field);
        }

        /// <summary>
        /// Every segment but the last picks one topic through getChild; the last must be a "*"
        /// pattern and gives all matches. For "regions:*[type=city]" the result is every child of
        /// regions whose type is city. A missing middle step throws on the next step, and an empty
        /// path returns an empty list.
        /// </summary>
        public ArrayList getTopicList(String path)
        {
            StringTokenizer st = new StringTokenizer(path, ":");
            Topic currentTopic = this;
            while (st.hasMoreTokens())
            {
                String key = st.nextToken();
                if (st.hasMoreTokens())
                {
                    currentTopic = currentTopic.getChild(key);
                }
                else
                {
                    return currentTopic.getChildren(key);
                }
            }
            return new ArrayList();
        }

        public ArrayList getTopicItemsList(String path, String fieldsMask)
        {
            ArrayList src = getTopicList(path);
            return getTopicItemsList(src, fieldsMask);
        }

        /// <summary>
        /// Returns one value per topic in the same order, with null where a topic lacks the field.
        /// </summary>
        public ArrayList getTopicItemList(String path, String field)
        {
            ArrayList items = getTopicList(path);
            ArrayList result = new ArrayList(items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                Topic t = (Topic)items[i];
                result.Add(t.getItem(field));
            }
            return result;
        }

        /// <summary>
        /// fieldsMask lists attribute names separated by ";", as in "name;code". The result holds
        /// one Hashtable per topic, in input order.
        /// </summary>
        public ArrayList getTopicItemsList(ArrayList topics, String fieldsMask)
        {
            ArrayList itemList = new ArrayList(topics.Count);

            StringTokenizer st = new StringTokenizer(fieldsMask, ";");
            ArrayList list = new ArrayList();
            while (st.hasMoreTokens())
            {
                list.Add(st.nextToken());
            }

            if (list.Count < 1)
            {
                throw new ArgumentException("Incorrect fields:" + fieldsMask);
            }

            String[] fields = new String[list.Count];
            list.CopyTo(fields);

            for (int i = 0; i < topics.Count; i++)
            {
                Topic t = (Topic)topics[i];
                Hashtable values = new Hashtable();
                for (int j = 0; j < fields.Length; j++)
                {
                    String field = fields[j];
                    // Values must be strings, because a Topic or other object stored under the
                    // field makes the cast throw. A field the topic lacks is simply left out of
                    // its Hashtable.
                    String value = (String)t.getItem(field);
                    if (value != null)
                        values[field] = value;
                }
                itemList.Add(values);

            }
            return itemList;
        }


        /// <summary>
        /// Accepts only "*" for all child topics or "*[column=value]" for those whose column
        /// matches, and throws ArgumentException for anything else.
        /// </summary>
        private ArrayList getChildren(String key)
        {
            if (!key.StartsWith("*"))
            {
                throw new ArgumentException("Incorrect key:" + key);
            }
            ArrayList result = new ArrayList();
            if (ANY == key)
            {
                foreach (Object o in content.Values)
                {
                    if (o is Topic)
                    {
                        result.Add(o);
                    }
                }
                return result;
            }
            else
            {
                if (!key.StartsWith("*["))
                {
                    throw new ArgumentException("Incorrect key:" + key);
                }
                if (!key.EndsWith("]"))
                {
                    throw new ArgumentException("Incorrect key:" + key);
                }
                // Parses "*[type=city]": '=' is at index 6, so column is Substring(2, 4), which is
                // "type", and value is Substring(7, 4), which is "city". A key without '=' makes
                // Substring throw.
                String column = key.Substring(2, key.IndexOf('=') - 2);
                String value = key.Substring(key.IndexOf('=') + 1, key.Length - 2 - key.IndexOf('='));
                foreach (Object o in content.Values)
                {
                    if (o is Topic)
                    {
                        Topic child = (Topic)o;
                        // Every child topic checked must have the column, or ToString on the null
                        // value throws.
                        if (value == child.getItem(column).ToString())
                        {
                            result.Add(child);
                        }
                    }
                }
                return result;
            }
        }


        /// <summary>
        /// "*" returns the first child topic in Hashtable order, which is not defined.
        /// "*[column=value]" returns the first match or null. Any other key is a plain child name.
        /// </summary>
        public Topic getChild(String key)
        {
            if (ANY == key)
            {
                foreach (Object o in content.Values)
                {
                    if (o is Topic)
                    {
                        return (Topic)o;
                    }
                }
                return null;
            }
            else
            {
                if (key.StartsWith("*["))
                {
                    if (!key.EndsWith("]"))
                    {
                        throw new ArgumentException("Incorrect key:" + key);
                    }
                    String column = key.Substring(2, key.IndexOf('=') - 2);
                    String value = key.Substring(key.IndexOf('=') + 1, key.Length - 2 - key.IndexOf('='));
                    foreach (Object o in content.Values)
                    {
                        if (o is Topic)
                        {
                            Topic child = (Topic)o;
                            if (value == child.getItem(column).ToString())
                            {
                                return child;
                            }
                        }
                    }
                    return null;
                }
                else
                {
                    // If the key names a plain attribute rather than a topic, the cast throws
                    // InvalidCastException.
                    return (Topic)getItem(key);
                }
            }
        }

        /// <summary>
        /// Produces the name on its own line, then "key=value;" for each entry. Child topics are
        /// rendered through their own ToString.
        /// </summary>
        public override String ToString()
        {
            String result = name + "\n";
            foreach (Object key in content.Keys)
            {
                result = String.Concat(new Object[] { result, key, "=", content[key], ";" });
            }
            result += "\n";
            return result;
        }

        // ---------------- реализация сортировки

        public ArrayList getSortedTopicList(String path, String field, bool descending)
        {
            // Sorts the children found by getTopicList by the field, using TopicComparer, in
            // descending order when asked.
            ArrayList items = getTopicList(path);
            items.Sort(new TopicComparer(field));
            if (descending) items.Reverse();
            return items;
        }

        private class TopicComparer : IComparer
        {
            private String field;

            public TopicComparer(String field)
            {
                this.field = field;
            }

            /// <summary>
            /// Null entries sort last. Both topics must hold the field as a string: a missing field
            /// makes CompareTo throw, and a non-string value makes the cast throw.
            /// </summary>
            public int Compare(Object one, Object two)
            {
                if (one == null)
                    return 1;
                if (two == null)
                    return -1;
                Topic t1 = (Topic)one;
                Topic t2 = (Topic)two;

                String v1 = (String)t1.getItem(field);
                String v2 = (String)t2.getItem(field);
                return v1.CompareTo(v2);
            }
        }


        public void swap(Object[] arr, int i, int j)
        {
            Object t = arr[i];
            arr[i] = arr[j];
            arr[j] = t;
        }


        /// <summary>
        /// Sorts the matching topics by field, then copies the fieldsMask attributes of each one,
        /// keeping the sorted order.
        /// </summary>
        public ArrayList getSortedTopicItemsList(String path, String fieldsMask, String field, bool descending)
        {
            ArrayList sorted = getSortedTopicList(path, field, descending);
            return getTopicItemsList(sorted, fieldsMask);
        }
    }
}
