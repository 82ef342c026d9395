/*
 * Starts the client: registers the script modules on the shared interpreter, prepares entity
 * reading and networking, loads the common and init entities from embedded resources, then hands
 * control to the script function init in module init. Any exception is logged and shown in a
 * message box. Whether startup succeeds or fails, network events are switched off and the logger
 * is disposed.
 */
using System;
using System.Windows.Forms;
using Garrevik.Handy.Core;
using Garrevik.Handy.Entity;
using Garrevik.Handy.Gui;
using Garrevik.Handy.Lisp;
using Garrevik.Handy.Net;
using Garrevik.Handy.Resources;
using Garrevik.Handy.Thesaurus;
using Garrevik.Handy.Util;
using Garrevik.Handy.Util.Xml;
using Garrevik.Handy.Wrappers;


namespace Garrevik.Handy.Browser
{    
    public class HandyClient
	{
		public static void Main()
		{
            try
            {
                Logger.Info("Starting...");
                Interpreter interp = Interpreter.getInstance();
                interp.addModule(new DocumentsModule());
                interp.addModule(new GuiModule());
                interp.addModule(new XmlModule());
                interp.addModule(new ClientInfoModule());
                interp.addModule(new CryptoModule());
                interp.addModule(new ThesaurusModule());
                interp.addModule(new TransportModule());
                interp.addModule(new UtilsModule());
                interp.addModule(new PrintModule());

                ContentTypeFactory.EntityReader = new EntityReader();
                NetworkManager.getInstance(5);
                EntityLoader.LoadEntity("handy", "common", "ru_RU");
                EntityLoader.LoadEntity("handy", "init", "ru_RU");

                // Evaluated only after both entities are loaded, because loading an entity is what
                // feeds its script modules into this interpreter.
                interp.eval("(init::init)", null);

                // Hangs up only when a nonzero session value is set.
                if (Ras.session != 0)
                    Ras.HangUp();

                Logger.Info("The end!");

            }
            catch (System.Exception e)
            {
                Logger.Error(e);
                MessageBox.Show(e.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);	
            }
            finally
            {
                NetworkManager.getInstance().EnableRaisingEvents = false;
                Logger.Dispose();
            }
        }
	}
}
