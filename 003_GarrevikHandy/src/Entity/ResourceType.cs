using System;

namespace Garrevik.Handy.Entity
{
	/// <summary>
	/// Класс описывает разновидность ресурса сущности.
	/// </summary>
	public class ResourceType
	{
		private ResourceType()
		{
		}

		private static string[] name =new string[]{
			"lisp-module"
			,"xml"
			,"properties"
			,"java-class"
			,"ref-xml"
			,"image"
            , "lisp-debug"
		};

        /// <summary>
        /// Тип ресурса: скрипт.
        /// </summary>
        public const int LISP_MODULE = 0;
        /// <summary>
        /// Тип ресурса: XML.
        /// </summary>
        public const int XML = 1;
        /// <summary>
        /// Тип ресурса: property.
        /// </summary>
        public const int PROPERTIES = 2;
        /// <summary>
        /// Тип ресурса: Java-класс.
        /// </summary>
        public const int JAVA_CLASS = 3;
        /// <summary>
        /// Тип ресурса: ссылка на XML.
        /// </summary>
        public const int REF_XML = 4;
        /// <summary>
        /// Тип ресурса: изображение.
        /// </summary>
        public const int IMAGE = 5;
        /// <summary>
        /// Тип ресурса: скрипт с отладочной информацией.
        /// </summary>
        public const int LISP_DEBUG = 6;

        /// <summary>
        /// Метод возвращает тип ресурса по его идентификатору.
        /// </summary>
        /// <param name="type">Идентификатор типа ресурса.</param>
        /// <returns>
        /// Тип ресурса по идентификатору:
        /// lisp-module - скрипт,
        /// xml - XML,
        /// properties - property,
        /// java-class - Java-класс,
        /// ref-xml - ссылка на XML,
        /// image - изображение,
        /// lisp-debug - скрипт с отладочной информацией.
        /// </returns>
		public static string getTypeName(int type)
		{
			if (type < 0 || type >= name.Length)
			{
				throw new System.Exception("Unsupported resource type code: " + type);
			}
			return name[type];
		}
	}
}
