/*
 * Holds the result of a service call: the service id, the data object, the content type, the
 * response code as text and an optional warning. On success doRequest puts the parsed reply in
 * data; on failure it puts an error message string there, with content type "string" and a code
 * such as "999".
 */
using System;

namespace Garrevik.Handy.Service 
{
	public class Response 
	{
		private string uid;
		private Object data;
		private string contentType;
		private string responseCode;
        private string warnMsg;


		public Response(string uid, Object data, string contentType, string responseCode) : this(uid, data, contentType, responseCode, null) 
        {
		}

        public Response(string uid, Object data, string contentType, string responseCode, string warnMsg) 
        {
            this.uid = uid;
            this.data = data;
            this.warnMsg = warnMsg;
            this.contentType = contentType;
            this.responseCode = responseCode;
        }

        public string getUid() { return uid; }
        public string ContentType { get { return contentType; } }
		public Object getData() { return data; }
		public string getResponseCode() { return responseCode; }
		public string getWarnMsg() { return warnMsg; }

	}
}
