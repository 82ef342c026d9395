/*
 * Provides a client held apart from the base singleton that reuses the connection settings of an
 * existing IBTPClient but knows one service id, SEND_EXT_AUTH_SMS, mapped to a protected path.
 * getInstance builds it once from the passed client's properties. Its constructor repeats the base
 * setup: it parses the ports, follows the online state through NetworkManager, and stores the
 * device IP in hex for the IP request property.
 */
using System;
using System.Collections;

using Garrevik.Handy.Net.GSL;
using Garrevik.Handy.Net.Protocol;
using Garrevik.Handy.Core;
using Garrevik.Handy.Net;
using Garrevik.Handy.Security;
using Garrevik.Handy.Security.RSA;
using Garrevik.Handy.Util;
using Garrevik.Handy.Util.Xml;
using ICSharpCode.SharpZipLib.GZip;

namespace Garrevik.Handy.Service 
{
	public class ExtAuthIBTPClient : IBTPClient 
	{
        /// <summary>
        /// Kept apart from IBTPClient.instance, so the base singleton and this one exist side by
        /// side.
        /// </summary>
        private static ExtAuthIBTPClient instance = null;

        // завернут как синглтон
        public static ExtAuthIBTPClient getInstance(IBTPClient ibtp)
        {
            // After the first call the argument is ignored, so settings changed on ibtp later
            // never reach this client.
            if (instance != null)
            {
                return instance;
            }
            // Ports go back to text and are parsed again by the constructor; a missing proxy port
            // arrives as "-1" and stays -1.
            instance = 
                new ExtAuthIBTPClient(ibtp.ServerAddr, ibtp.ServerPort.ToString(), ibtp.ServerRoot, ibtp.ProxyAddr, ibtp.ProxyPort.ToString(), ibtp.ProxyLogin, ibtp.ProxyPass);
            return instance;
        }

        private ExtAuthIBTPClient(string serverAddr,
             string serverPort, string serverRoot,
                               string proxyAddr, string proxyPort,
                               string proxyLogin, string proxyPass) 
        {
            this.serverAddr = serverAddr;
            this.serverPort = Int32.Parse(serverPort);
            this.serverRoot = serverRoot;

            this.proxyAddr = proxyAddr;
            this.proxyPort = proxyPort != null ? Int32.Parse(proxyPort) : -1;
            this.proxyLogin = proxyLogin;
            this.proxyPass = proxyPass;

            serviceUrls = new Hashtable();
            serviceDescriptions = new Hashtable();

            // Only this id is mapped, so other ids throw in constructServicePath unless
            // addServices adds them.
            serviceUrls["SEND_EXT_AUTH_SMS"] = "protected/SendExtAuthSms";
            serviceDescriptions["SEND_EXT_AUTH_SMS"] = "Отправка СМС с одноразовым паролем";

            isOnline = NetworkManager.getInstance().IsConnected;
            NetworkManager.getInstance().addListener(this);

            System.Net.IPAddress ip = IBTPConnection.GetIpAddress();
            if (ip != null)
            {
                deviceLocalIp = Utils.ConvertIpAddressToHex(ip.ToString());
            }
        }
	}
}
