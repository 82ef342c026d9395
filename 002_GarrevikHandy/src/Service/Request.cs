/*
 * Carries one service call: the id that selects the URL, the parameters that doRequest adds to and
 * connect sends as properties, and an optional body object.
 */
using System;
using System.Collections;

namespace Garrevik.Handy.Service
{
    public class Request
    {
        public string uid;
        public Hashtable param;
        public Object data;

        public Request(string uid, Hashtable param, Object data)
        {
            this.uid = uid;
            this.param = param;
            this.data = data;
        }
    }
}
