/*
 * Sends requests to the bank server over IBTPConnection and turns the replies into Response
 * objects. A client is held as a static instance made by the parameterised getInstance. It maps
 * service ids to URL paths, which addServices fills from the server's list, and it registers with
 * NetworkManager so that ChangeState keeps isOnline current. doRequest opens a new connection
 * through connect for each call, gzips the body and retries itself on password expiry or extended
 * authentication, at most three calls deep. When offline it answers from CacheManager or asks the
 * user to go online.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

using Microsoft.WindowsCE.Forms;

using Garrevik.Handy.Net.GSL;
using Garrevik.Handy.Net.Protocol;
using Garrevik.Handy.Security;
using Garrevik.Handy.Security.RSA;
using Garrevik.Handy.Core;
using Garrevik.Handy.Util;
using Garrevik.Handy.Util.Xml;
using ICSharpCode.SharpZipLib.GZip;
using Garrevik.Handy.Gui;
using Garrevik.Handy.Net;
using Garrevik.Handy.Gui.Comp;

namespace Garrevik.Handy.Service
{
    public class IBTPClient : INetworkStatusListener, IDisposable
    {

        /// <summary>
        /// Read by the parameterless getInstance; the seven-argument overload replaces it on each
        /// call.
        /// </summary>
        private static IBTPClient instance = null;
        protected string serverAddr;
        protected int serverPort;
        protected string serverRoot;

        protected Hashtable serviceUrls, serviceDescriptions;

        protected string proxyAddr;
        protected int proxyPort;
        protected string proxyLogin;
        protected string proxyPass;

        /// <summary>
        /// When true, connect adds LOGIN and PASS, plus SIG for a new session password, from
        /// CryptoHelper; setUseAuth changes it.
        /// </summary>
        protected bool useAuth = true;
        protected string root = "handy";
        /// <summary>
        /// Counts the doRequest calls active at once, nested retries included; doRequest refuses a
        /// fourth.
        /// </summary>
        private int requestCnt = 0;
        protected IBTPConnection connection;
        protected bool isOnline = true;
        /// <summary>
        /// Service ids whose replies are never stored in or read from CacheManager; addServices
        /// fills it from cache="off". Only ContainsKey is used.
        /// </summary>
        protected Hashtable excludedFromCache = new Hashtable();

        /// <summary>
        /// Device address converted to hex by Utils and sent as the IP property; stays empty when
        /// no address is found.
        /// </summary>
        protected string deviceLocalIp = "";

        public static IBTPClient getInstance()
        {
            if (instance != null)
            {
                return instance;
            }
            // A client must first be made by one of the parameterised overloads.
            throw new Exception("You must set IBTPClient parameters first.");
        }

        public static IBTPClient getInstance(string serverAddr,
                                             string serverPort,
                                             string serverRoot)
        {
            return getInstance(serverAddr, serverPort, serverRoot, null, null);
        }

        public static IBTPClient getInstance(string serverAddr,
                                             string serverPort,
                                             string serverRoot,
                                             string proxyAddr,
                                             string proxyPort)
        {
            return getInstance(serverAddr, serverPort, serverRoot, proxyAddr, proxyPort, null, null);
        }

        /// <summary>
        /// Always builds a new client and stores it as the instance, even if one exists.
        /// </summary>
        public static IBTPClient getInstance(string serverAddr,
                                             string serverPort,
                                             string serverRoot,
                                             string proxyAddr,
                                             string proxyPort,
                                             string proxyLogin,
                                             string proxyPass)
        {
            return instance =
                         new IBTPClient(serverAddr,
                                       serverPort,
                                       serverRoot,
                                       proxyAddr,
                                       proxyPort,
                                       proxyLogin,
                                       proxyPass
                                       );
        }

        /// <summary>
        /// Guards the connection field so that stopRequest and disconnect never act on a connection
        /// while it is being cleared.
        /// </summary>
        private object lockObj = new object();

        /// <summary>
        /// Lets a subclass set the fields itself; the service maps stay null until it does.
        /// </summary>
        protected IBTPClient() { }
        private IBTPClient(string serverAddr,
                           string serverPort,
                           string serverRoot,
                           string proxyAddr,
                           string proxyPort,
                           string proxyLogin,
                           string proxyPass)
        {
            this.serverAddr = serverAddr;
            // serverPort must be numeric text, or Int32.Parse throws.
            this.serverPort = Int32.Parse(serverPort);
            this.serverRoot = serverRoot;

            this.proxyAddr = proxyAddr;
            // A missing proxy port is stored as -1; connect ignores all proxy settings whenever
            // proxyAddr is null.
            this.proxyPort = proxyPort != null ? Int32.Parse(proxyPort) : -1;
            this.proxyLogin = proxyLogin;
            this.proxyPass = proxyPass;
            
            serviceUrls = new Hashtable();
            serviceDescriptions = new Hashtable();
            // Only the service list is known until addServices loads the rest.
            serviceUrls["GET_SERVICES"] = "ServiceList";
            serviceDescriptions["GET_SERVICES"] = "Список служб";

            // Starts from the current network state; the listener registration lets ChangeState
            // deliver later changes.
            isOnline = NetworkManager.getInstance().IsConnected;
            NetworkManager.getInstance().addListener(this);

            System.Net.IPAddress ip = IBTPConnection.GetIpAddress();
            if (ip != null)
            {
                deviceLocalIp = Utils.ConvertIpAddressToHex(ip.ToString());
            }
        }


        // адреса сервисов, загружаются при подключении
        public void addServices(XMLElement xml)
        {
            // A repeated id overwrites its URL and description; an id once excluded from the cache
            // stays excluded even if a later entry lacks cache="off".
            foreach (XMLElement element in xml.children)
            {
                string id = element.getStringAttribute("id");
                string urlPattern = element.getStringAttribute("url-pattern");
                string desc = element.getStringAttribute("desc");
                serviceUrls[id] = urlPattern;
                serviceDescriptions[id] = desc;
                if ("off".Equals(element.getStringAttribute("cache")))
                {
                    excludedFromCache[id] = id;
                }
            }
        }

        public void setUseAuth(bool b)
        {
            useAuth = b;
        }

        public void initGslContext(Stream s)
        {
            // Expects the keys RSAModulus and RSAPublicExponent as hex strings.
            Hashtable props = Properties.Load(s);
            initGslContext(Utils.hexToBytes((String)props["RSAModulus"]),
                Utils.hexToBytes((String)props["RSAPublicExponent"]));
        }

        public void initGslContext(byte[] rsaModulus, byte[] rsaPublicExponent)
        {
            // Clears every stored context, then stores one under this server's address and port so
            // that later connections to it find the key.
            GSLContext.clearCtxStore();
            RSAPublic key = new RSAPublic(rsaModulus, rsaPublicExponent);
            GSLContext gslCtx = GSLContext.createContext(key);
            GSLContext.putContext(serverAddr, serverPort, gslCtx);
        }


        /// <summary>
        /// Called by doRequest for each attempt; it builds a new connection and sets all request
        /// properties before connect() opens it.
        /// </summary>
        protected void connect(string uid, Hashtable userParams)
        {
            if (proxyAddr == null)
            {
                connection = new IBTPConnection(serverAddr, serverPort);
            }
            else
            {
                connection = new IBTPConnection(serverAddr, serverPort, proxyAddr, proxyPort, proxyLogin, (proxyPass != null ? proxyPass.ToCharArray() : null));
            }

            string url = null;
            // A URL parameter overrides the path looked up by uid, and it is also sent as a
            // property by the loop below.
            if (userParams != null && userParams["URL"] != null)
            {
                url = (string)userParams["URL"];
            }
            connection.setServiceName(url == null ? constructServicePath(uid) : url);

            connection.setRequestEncoding("Windows-1251");
            connection.setRequestProperty("ENCODING", "Windows-1251");

            connection.setRequestProperty("LOC", "ru_RU");
            
            connection.setRequestProperty("IP", this.deviceLocalIp);

            // A PASS2 value kept from an earlier successful reply is sent back on each later
            // connection.
            string sessionID = IBTPConnection.getPass2();
            if (sessionID != null)
            {
                connection.setRequestProperty("PASS2", sessionID);
            }

            if (useAuth)
            {
                CryptoHelper ch = CryptoHelper.getInstance();
                CryptoEngine ce = CryptoHelper.getEngine();

                byte[] sessionPassword = ch.getSessionPassword();
                // With no session password yet, a random one is generated and signed with the
                // device key, so SIG travels only on that first connection while PASS travels on
                // each one.
                if (sessionPassword == null)
                {
                    // нужно подписать случайный пароль
                    ch.nextSessionPassword();
                    sessionPassword = ch.getSessionPassword();
                    string sig = Utils.bytesToHex(ce.sign(sessionPassword));
                    connection.setRequestProperty("SIG", sig);
                }

                connection.setRequestProperty("LOGIN", ce.getKeySN());
                connection.setRequestProperty("PASS", Utils.bytesToHex(sessionPassword));
            }

            // Every parameter goes out as a property, including Format and any OTP fields that
            // doRequest added; values must be strings or the cast throws.
            if (userParams != null)
            {
                foreach (string k in userParams.Keys)
                {
                    connection.setRequestProperty(k, (string)userParams[k]);
                }
            }

            connection.connect();
        }

        protected void disconnect()
        {
            lock (lockObj)
            {
                if (connection != null)
                {
                    connection.disconnect();
                    connection = null;
                }
            }
        }

        protected string constructServicePath(string uid)
        {
            // Example: with serverRoot "app", the pattern "/ServiceList" or "ServiceList" gives
            // "/app/ServiceList"; an unknown id throws ArgumentException.
            string url = (string)serviceUrls[uid];
            if (url == null)
            {
                throw new ArgumentException("Service with id=" + uid + " not found!");
            }
            return "/" + serverRoot + "/" + (url.StartsWith("/") ? url.Substring(1) : url);
        }

        public Response doRequest(Request req)
        {
            Response resp = null;
            string uid = req.uid;
            CacheManager cacheMgr = CacheManager.getInstance();

            if (req.param == null)
            {
                req.param = new Hashtable();
            }

            // Asks for a gzip reply. The same Hashtable is reused by the retries, so keys added
            // here and by extended authentication remain.
            req.param["Format"] = "gzip";

            bool connectedByMyself = false;
            // Offline, a cached reply for the request is returned as it is, with no connection.
            if (!isOnline)
            {
                if (!excludedFromCache.ContainsKey(req.uid))
                {
                    resp = cacheMgr.Get(req);
                }

                if (resp != null)
                {
                    return resp;
                }

                string strWantOnline = "Для дальнейшей работы необходимо\nподключение к серверу. Установить?";
                var dlgResult = MessageBox.Show(strWantOnline, "Автономная работа", MessageBoxButtons.OKCancel,
                                                MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                // Accepting marks the network connected for this call only; connectedByMyself
                // makes finally set it back to offline.
                if (dlgResult == DialogResult.OK)
                {
                    connectedByMyself = true;
                    NetworkManager.getInstance().IsConnected = true;
                }
                else
                {
                    string message = "Необходимо установить подключение к серверу.";
                    // Refusing returns an error Response with code "999" and the message as string
                    // data.
                    Response response = new Response(uid, message, "string", "999");
                    return response;
                }
            }


            Stream os = null;
            Stream input = null;
            int responseCode = -1;
            // Each nested retry raises the counter before its try. Three password-expiry replies
            // in a row bring it to 4; it is stepped back, and the third call catches the exception
            // and returns it as a Response carrying that call's response code.
            if (++requestCnt > 3)
            {
                requestCnt--;
                throw new Exception("Invalid server response (IBTP_PASSWORD_EXPIRED got 3 times)");
            }
            try
            {
                connect(uid, req.param);

                if (req.data != null)
                {
                    // The body is gzipped straight into the connection's output stream; Finish
                    // writes the gzip trailer before the response code is read.
                    os = new GZipOutputStream(connection.getOutputStream());

                    ContentTypeFactory.objectToStream(req.data, os);

                    ((GZipOutputStream)os).Finish();
                }

                responseCode = connection.getResponseCode();
                IBTPResponseHeader responseHeaders = connection.getResponseHeader();

                switch (responseCode)
                {
                    // Drops the session password and the connection, then retries the whole
                    // request, so connect signs a new password and sends SIG.
                    case IBTPConnection.IBTP_PASSWORD_EXPIRED:
                        // необходимо выполнить процедуру логона
                        CryptoHelper ch = CryptoHelper.getInstance();
                        ch.resetSessionPassword();
                        disconnect();
                        return doRequest(req);
                    case IBTPConnection.IBTP_PROXY_AUTH_REQUIRED:
                        throw new IOException("Неправильный пароль или логин для прокси-сервера.");

					// The server's OTPT and ESID headers are passed to ExtendedAuthenticator; a
					// null result means no one-time password was got, and the request fails.
					case IBTPConnection.IBTP_EXT_AUTHENTICATION_REQUIRED:
						string otpt = responseHeaders.get("OTPT");
						string sid = responseHeaders.get("ESID");

						ExtendedAuthenticator auth = new ExtendedAuthenticator(otpt, sid);
						ExtendedAuthentication ea = auth.getExtendedAuthentication();

						if (ea != null) {
							// The one-time password, its type and the session id go with the same
							// parameters into the retry, where connect sends them as properties.
							req.param["OTP"] = ea.getPassword();
							req.param["OTPT"] = ea.getOtpType();
                            req.param["ESID"] = sid;

                            resp = doRequest(req);
                            return resp;
                        }
                        throw new Exception("Ошибка при подключении к банковскому серверу");                    

                    // Any other code throws with the server's message, and the catch turns it into
                    // a Response that carries that code.
                    default:
                        string errorMessage = connection.getResponseMessage();
                        throw new Exception(errorMessage);

                    case IBTPConnection.IBTP_OK:
                        string contentType = connection.getContentType();
                        string format = connection.getResponseProperty("Format");
                        string warnMsg = connection.getResponseProperty("WARN");

                        // Stored statically on IBTPConnection, so connect sends it with each later
                        // request.
                        string pass2 = connection.getResponseProperty("PASS2");
                        if (pass2 != null)
                        {
                            IBTPConnection.setPass2(pass2);
                        }

                        input = connection.getInputStream();
                        // Both sides are strings, so == compares values; the reply is decompressed
                        // only when its Format is gzip.
                        if ("gzip" == format)
                        {
                            input = new GZipInputStream(input);
                        }
                        object responseData = null;
                        // For cacheable services the whole body is read into memory, stored in the
                        // cache as raw bytes, and then parsed from a second memory stream. The
                        // cached Response holds the bytes and the returned one holds the parsed
                        // object.
                        if (!excludedFromCache.ContainsKey(req.uid))
                        {
                            byte[] data;
                            using (MemoryStream ms = new MemoryStream())
                            {
                                // переписываем ответ в память
                                byte[] buf = new byte[1024];
                                int count = 0;
                                while ((count = input.Read(buf, 0, 1024)) > 0)
                                {
                                    ms.Write(buf, 0, count);
                                }
                                data = ms.ToArray();
                                resp = new Response(uid, data, contentType != null ? contentType : "", responseCode.ToString(), warnMsg);
                                cacheMgr.Add(req, resp);
                            }
                            using (MemoryStream ms = new MemoryStream(data))
                            {
                                responseData = ContentTypeFactory.objectFromStream(contentType, ms, connection);
                            }
                        }
                        else
                        {
                            // Excluded services are parsed straight from the network stream.
                            responseData = ContentTypeFactory.objectFromStream(contentType, input, connection);
                        }
                        // Closed and set to null here so that finally does not close it again.
                        input.Close();
                        input = null;

                        resp = new Response(uid, responseData, contentType != null ? contentType : "", responseCode.ToString(), warnMsg);
                        return resp;
                }

            }
            catch (Exception e)
            {
                string msg = e.Message;
                // A cancel through stopRequest reports IBTP_CONNECTION_CANCELED whatever the
                // exception was.
                if (connection != null && connection.WasCanceled)
                {
                    responseCode = IBTPConnection.IBTP_CONNECTION_CANCELED;
                }
                else
                    if (e is IOException)
                    {
                        msg = "Ошибка при подключении к банковскому серверу : " + msg;
                    }

                // A failure before any code was read (-1), or after an OK code, maps to 999, so an
                // error Response never carries the OK code.
                if (responseCode == IBTPConnection.IBTP_OK || responseCode == -1)
                {
                    responseCode = 999;
                }
                resp = new Response(uid, msg, "string", responseCode.ToString());
                return resp;
            }
            finally
            {
                // Runs on every exit, the return of a retry included, so each call undoes its own
                // increment; errors on close are ignored and the connection is released.
                requestCnt--;
                try
                {
                    if (os != null) os.Close();
                }
                catch (IOException)
                {
                }

                try
                {
                    if (input != null) input.Close();
                }
                catch (IOException)
                {
                }


                // In a retry chain the inner call has already disconnected; disconnect does
                // nothing when connection is null.
                disconnect();
                if (connectedByMyself)
                {
                    NetworkManager.getInstance().IsConnected = false;
                }

            }

        }

        /// <summary>
        /// Holds lockObj so it cannot run between disconnect's null check and its clearing of
        /// connection; WasCanceled skips a second cancel.
        /// </summary>
        public void stopRequest()
        {
            lock (lockObj)
            {
				if (connection != null && !connection.WasCanceled)
				{
                    connection.stopRequest();
					Util.Logger.Info("Request canceled by user");
				}
            }
        }
        public string ServerAddr { get { return serverAddr; } }
        public int ServerPort { get { return serverPort; } }
        public string ServerRoot { get { return serverRoot; } set { serverRoot = value; } }
        public string ProxyAddr { get { return proxyAddr; } }
        public int ProxyPort { get { return proxyPort; } }
        public string ProxyLogin { get { return proxyLogin; } }
        public string ProxyPass { get { return proxyPass; } }
        /// <summary>
        /// Called by NetworkManager as a listener; it affects only later doRequest calls.
        /// </summary>
        public void ChangeState(bool isOnline)
        {
            this.isOnline = isOnline;
        }

        public MessageWindow GetMessageWindow()
        {
            return null;
        }

        /// <summary>
        /// Unregisters from NetworkManager; the static instance field is left unchanged.
        /// </summary>
        public void Dispose()
        {
            NetworkManager.getInstance().removeListener(this);
        }
    }
}
