using Thesaurus = Garrevik.Handy.Thesaurus;

namespace Garrevik.Handy.Entity
{
	/// <summary>
	/// Класс сущности инкапсулирующий отдельный загружаемый элемент сущности.
	/// </summary>
	public class EntityItem
	{
		/// <summary>
		/// Идентификатор типа элемента.
		/// </summary>
		/// <returns>Идентификатор типа элемента.</returns>
		public int ItemTypeID
		{
			get{return typeID;}
			set{typeID=value;}
		}

		private int typeID;
		/// <summary>
		/// Имя элемента сущности.
		/// </summary>
		/// <returns>Имя элемента сущности.</returns>
		public string ItemName
		{
			get{return name;}
			set{name=value;}
		}

		private string name;
		/// <summary>
		/// Содержимое элемента сущности.
		/// </summary>
		/// <returns>Содержимое элемента сущности.</returns>
		public object ItemContent
		{
			get{return obj;}
			set{obj=value;}
		}

		private object obj;
		
		
		/// <summary>
		/// Конструктор класса загружаемого элемента сущности.
		/// </summary>
		/// <param name="_typeID">Идентификатор типа загружаемого элемента.</param>
		/// <param name="_name">Имя загружаемого элемента.</param>
		/// <param name="_obj">Содержимое загружаемого элемента.</param>
		public EntityItem(int _typeID, string _name, object _obj)
		{
			typeID=_typeID;
			name=_name;
			obj=_obj;
		}
	}
}
