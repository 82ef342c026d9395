/*
 * Keeps one shared root Topic and offers operations on the tree by colon-separated path, passing
 * most lookups on to the root. One instance is created the first time getInstance is called and is
 * shared from then on. shutdown empties the root and drops the shared instance, so the next
 * getInstance builds a fresh, empty tree. addTopic and removeTopic need the parent path to exist
 * already, while appendTopic and makeEmptyTopic create any missing levels on the way down.
 */
namespace Garrevik.Handy.Thesaurus
{
    using System;
    using System.Collections;
    using Garrevik.Handy.Util;

    /// <summary>
    /// Управление таксономической структурой
    /// </summary>
    public class ThesaurusManager
    {
        public static String ROOT_PATH = "";

        /// <summary>
        /// Shared instance, created on the first getInstance call and reset to null by shutdown.
        /// </summary>
        private static ThesaurusManager manager;

        /// <summary>
        /// The root is named after ROOT_PATH, and its path starts empty, so children added to it
        /// get paths such as ":a".
        /// </summary>
        private Topic root = new Topic(ROOT_PATH, new Hashtable());

        public ThesaurusManager()
        {
        }

        public static ThesaurusManager getInstance()
        {
            if (manager == null)
            {
                manager = new ThesaurusManager();
            }
            return manager;
        }

        /// <summary>
        /// Clearing the content first means anyone still holding the root sees it empty. After
        /// this, calls on this instance find root null and throw. getInstance returns a new
        /// manager.
        /// </summary>
        public void shutdown()
        {
            root.getContent().Clear();

            root = null;
            manager = null;
        }

        /// <summary>
        /// The path must resolve. Otherwise getTopic returns null and the call throws
        /// NullReferenceException. A topic that already has the same name under that parent is
        /// replaced.
        /// </summary>
        public void addTopic(String path, Topic topic)
        {
            Topic t = getTopic(path);

            t.addItem(topic.getName(), topic);
        }

        public void removeTopic(String path, String name)
        {
            Topic t = getTopic(path);

            t.removeItem(name);
        }

        /// <summary>
        /// Walks the path and creates any level that is missing. With an empty tree, "a:b" creates
        /// a and b and then adds the topic under b. A segment such as "*" that matches nothing
        /// creates a topic literally named "*".
        /// </summary>
        public void appendTopic(String path, Topic topic)
        {
            StringTokenizer st = new StringTokenizer(path, ":");
            Topic currentTopic = root;
            while (st.hasMoreTokens())
            {
                String token = st.nextToken();
                Topic child = currentTopic.getChild(token);
                if (child == null)
                {
                    child = new Topic(token);
                    currentTopic.addTopic(child);
                }
                currentTopic = child;
            }
            currentTopic.addTopic(topic);
        }

        /// <summary>
        /// Returns the deepest topic on the path, creating any that are missing. An empty path
        /// returns null, not the root.
        /// </summary>
        public Topic makeEmptyTopic(String path)
        {
            StringTokenizer st = new StringTokenizer(path, ":");
            Topic currentTopic = root;
            Topic child = null;
            while (st.hasMoreTokens())
            {
                String token = st.nextToken();
                child = currentTopic.getChild(token);
                if (child == null)
                {
                    child = new Topic(token);
                    currentTopic.addTopic(child);
                }
                currentTopic = child;
            }
            return child;
        }

        /// <summary>
        /// An empty path returns the root. Any other path is resolved by Topic.getTopic and gives
        /// null when a step is missing.
        /// </summary>
        public Topic getTopic(String path)
        {
            if (ROOT_PATH == path)
            {
                return root;
            }
            return root.getTopic(path);
        }

        /// <summary>
        /// The last path segment must be a "*" pattern; see Topic.getTopicList.
        /// </summary>
        public ArrayList getTopicList(String path)
        {
            return root.getTopicList(path);
        }

        public ArrayList getTopicItemList(String path, String fields)
        {
            return root.getTopicItemList(path, fields);
        }

        public ArrayList getTopicItemsList(String path, String fields)
        {
            return root.getTopicItemsList(path, fields);
        }

        public ArrayList getSortedTopicItemsList(String path, String fieldsMask, String field, bool descending)
        {
            return root.getSortedTopicItemsList(path, fieldsMask, field, descending);
        }

        public Topic getRoot()
        {
            return root;
        }
    }
}
