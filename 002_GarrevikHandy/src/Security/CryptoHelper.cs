using System;
using System.Collections;

namespace Garrevik.Handy.Security
{
    /// <summary>	Класс представляет помощника по работе с криптографией. </summary>
	public class CryptoHelper
	{
		private CryptoEngine engine;
		private CryptoEngine freezeEngine;
		private byte[] sessionPassword;

		/// <summary>	Default instance <br/> Экземпляр по умолчанию. </summary>
		private static CryptoHelper helper;

		/// <summary>	Все помощники. </summary>
		private static Hashtable helpers;

		/// <summary>	Конструктор. </summary>
		private CryptoHelper()
		{
			this.engine = new CryptoEngine();
			this.freezeEngine = null;
			this.sessionPassword = null;
		}

		/// <summary>	Возвращает экземпляр по умолчанию. </summary>
		/// <returns>	A CryptoHelper. </returns>
		public  static CryptoHelper getInstance()
		{
			if (helper == null)
			{
				helper = new CryptoHelper();
			}
			return helper;
		}
		/// <summary>	Возвращает движок экземпляра по умолчанию. </summary>
		/// <returns>	The engine. </returns>
		public  static CryptoEngine getEngine()
		{
			return CryptoHelper.getInstance().engine;
		}

		/// <summary>	Получить пароль сеанса. </summary>
		/// <returns>	null, если пароль не задан, иначе копия пароля сеанса. </returns>
		public  byte[] getSessionPassword()
		{
			if (sessionPassword == null)
			{
				return null;
			}
			byte[] result = new byte[sessionPassword.Length];
			Array.Copy(sessionPassword, 0, result, 0, result.Length);
			return result;
		}

		/// <summary>	Генерирует следующий пароль сеанса. </summary>
		public  void nextSessionPassword()
		{
			if (sessionPassword == null)
			{
				sessionPassword = new byte[32];
			}
			engine.getRandomBytes(this.sessionPassword);
		}
		/// <summary>	Сбросить пароль. </summary>
		public  void resetSessionPassword()
		{
			sessionPassword = null;
		}
		/// <summary>	Заморозить движок. </summary>
		public  void freeze()
		{
			if (engine != null)
			{
				freezeEngine = engine.copy();
			}
		}
		/// <summary>	Разморозить движок. </summary>
		public  void unfreeze()
		{
			if (freezeEngine != null)
			{
				engine = freezeEngine;
			}
		}

		/// <summary>	Возвращает движок для данного идентификатора. </summary>
		/// <param name="rootId">	Идентификатор корневого. </param>
		/// <returns>	The engine. </returns>
		public static CryptoEngine getEngine(String rootId)
		{
			return getInstance(rootId).engine;
		}

		/// <summary>	Возвращает помощника для идентификатора либо экземпляр по умолчанию. </summary>
		/// <param name="rootId">	Идентификатор корневого. </param>
		/// <returns>	The instance. </returns>
		public static CryptoHelper getInstance(String rootId)
		{
			if (helpers == null)
			{
				helpers = new Hashtable();
			}
			CryptoHelper helper = (CryptoHelper) helpers[rootId];
			if (helper == null)
			{
				helper = getInstance();
			}
			return helper;
		}

		/// <summary>	Регистрирует нового помощника для идентификатора. </summary>
		/// <param name="rootId">	Идентификатор корневого. </param>
		public static void register(String rootId)
		{
			if (helpers == null)
			{
				helpers = new Hashtable();
			}
			CryptoHelper helper = new CryptoHelper();
			helpers[rootId] = helper;
		}

		/// <summary>	Устанавливает экземпляр по умолчанию. </summary>
		/// <param name="rootId">	Идентификатор корневого. </param>
		public  static void setDefaultInstance(String rootId)
		{
			CryptoHelper.helper = getInstance(rootId);
		}
	}
}
