using System;

namespace Garrevik.Handy.Gui
{
	/// <summary>
	/// Класс представляет собой обработчик событий формы<br>
	/// Класс представляет собой абстракцию, которая объединяет в себе обработку<br> 
	/// нескольких событий и может быть связана с множеством элементов формы<br> 
	/// атрибут eventsMask - битовая маска типов событий. Содержит одну или несколько констант EVENT_*<br>
	/// атрибут sourceFilter - список фильтров, содержащий названия элементов (или one/many contexts в XML) из анкеты<br>
	/// </summary>
	public abstract class HandyEventHandler 
	{
		public const int EVENT_PRESSED = 2;
		public const int EVENT_SELECTED = 4;
		public const int DATA_CHANGED = 8;							                 	        		
		public String[] sourceFilter = null;
		public string name;		

		protected readonly String[] EVENT_NAMES = { "event-pressed", "event-selected", "data-changed"};

		public abstract void processEvent(string nameEl, object form);
		//by default any event
		public int eventsMask = -1;		

		public HandyEventHandler(string name, int eventsMask, string[] sourceFilter)
		{
			this.eventsMask = eventsMask;
			this.sourceFilter = sourceFilter;
			this.name = name;
		}

		public HandyEventHandler(string name, string[] eventsMask, string[] sourceFilter)
		{
			this.eventsMask = 0;
			#region Creates eventsMask from names of events
			for(int i = 0; i < eventsMask.Length; i++)
			{
				int eventBit = -1;
				for(int j = 0; j < EVENT_NAMES.Length; j++)
				{
					if(EVENT_NAMES[j].Equals(eventsMask[i]))
					{
						eventBit = (2 << j);
						break;
					}
				}
				if(eventBit == -1)
				{
					this.eventsMask = -1;
					break;
				}
				this.eventsMask |= eventBit;
			}
			#endregion
			this.sourceFilter = sourceFilter;
			this.name = name;
		}
		public string getHandlerName()
		{
			return name;
		}
		public string toString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			for(int i = 0; i < sourceFilter.Length; i ++)
			{
				sb.Append(sourceFilter[i]).Append("&");
			}
			return name + " events_mask=" + eventsMask + " s=" + sb;
		}
	}
}
