using System.IO;
using System.Text;

namespace Garrevik.Handy.Entity
{
	/// <summary>
	/// Класс инкапсулирующий заголовок потока сущности.
	/// </summary>
	public class StreamHeader
	{
		protected int offset;
		protected int size;
		protected int type;
		protected string name;

		protected StreamHeader(){
		}

		/// <summary>
		/// Конструктор класса заголовка потока сущности.
		/// </summary>
		/// <param name="stream">Входной поток.</param>
		public StreamHeader(Stream stream)
		{
			
			offset = EntityReader.readInt(stream);
			size = EntityReader.readInt(stream);
			type = stream.ReadByte();
			StringBuilder sb = new StringBuilder();
			int t;
			while ((t=stream.ReadByte()) != 0)
				sb.Append((char)t);
            name = sb.ToString();
		}
		
		/// <summary>
		/// Метод предоставляет смещение потока сущности, записанное в заголовке.
		/// </summary>
		/// <returns>Смещение потока сущности.</returns>
		public int getOffset()
		{
			return offset;
		}
		
		/// <summary>
		/// Метод предоставляет размер потока сущности в байтах.
		/// </summary>
		/// <returns>Размер потока сущности в байтах.</returns>
		public int getSize()
		{
			return size;
		}
		
		/// <summary>
		/// Метод предоставляет тип потока сущности.
		/// </summary>
		/// <returns>Тип потока сущности.</returns>
		public int getType()
		{
			return type;
		}
		
		/// <summary>
		/// Метод предоставляет имя потока сущности.
		/// </summary>
		/// <returns>Имя потока сущности.</returns>
		public string getName()
		{
			return name;
		}
	}
}
