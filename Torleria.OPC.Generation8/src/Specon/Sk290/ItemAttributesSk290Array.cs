namespace Torleria.OPC.Generation8.Specon.Sk290
{
	using System.Collections;
	using InSAT.OPC;
	using SpeconDevice;
	using SylaNo;

	///<summary> Класс для работы с массивом атрибутов параметров. </summary>
	internal class ItemAttributesSk290Array
	{
		#region Internal memebers
		// Массив атрибутов
		private ArrayList _attrArray = new ArrayList();
		#endregion

		#region Constructor
		public ItemAttributesSk290Array()
		{
		}
		#endregion

		#region Methods
		/// <summary>
		/// Добавление объекта атрибута в массив.
		/// </summary>
		/// <param name="attr">Объект атрибута.</param>
		/// <returns>Нет.</returns>
		public void Add(ItemAttributes attr)
		{
			// Accepts any ItemAttributes, but GetAt casts to ItemAttributesSk290, so adding
			// another subtype makes GetAt throw InvalidCastException for that position.
			_attrArray.Add(attr);
		}

		/// <summary>
		/// Получение объекта атрибута из массива
		/// </summary>
		/// <param name="pos">Позиция в массиве атрибутов.</param>
		/// <returns>Объект атрибута.</returns>
		public ItemAttributesSk290 GetAt(int pos)
		{
			// Valid positions are 0 to Count - 1; an empty list rejects every position.
			if( pos >= _attrArray.Count || pos < 0 )
				throw new System.ArgumentOutOfRangeException("Индекс элемента за пределами размера массива!");
			// The list is untyped, so this cast is where a wrong element type surfaces.
			return (ItemAttributesSk290)_attrArray[pos];
		}

		/// <summary>
		/// Изменение объекта атрибута в массиве
		/// </summary>
		/// <param name="pos">Позиция в массиве атрибутов.</param>
		/// <param name="item">Новый объект атрибута.</param>
		public void SetAt(int pos, ItemAttributesSk290 item)
		{
			// Replaces only an existing slot; the list never grows through SetAt, so append with
			// Add.
			if( pos >= _attrArray.Count || pos < 0 )
				throw new System.ArgumentOutOfRangeException("Индекс элемента за пределами размера массива!");
			_attrArray[pos] = item;
		}

		/// <summary>
		/// Получение размера массива.
		/// </summary>
		/// <returns>Размер массива</returns>
		public int GetCount()
		{
			return _attrArray.Count;
		}

		/// <summary>
		/// Удаление объекта из массива.
		/// </summary>
		/// <param name="d">Объект атрибута.</param>
		/// <returns>Нет.</returns>
		public void Remove(ItemAttributesSk290 d)
		{
			// Removes only the first match by Equals, and does nothing if the object is absent.
			_attrArray.Remove(d);
		}

		/// <summary>
		/// Удаление всего массива.
		/// </summary>
		public void Clear()
		{
			_attrArray.Clear();
		}
		#endregion
	}
}
