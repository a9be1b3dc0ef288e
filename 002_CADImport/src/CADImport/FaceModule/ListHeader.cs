using System;

namespace CADImport.FaceModule
{
	/// <summary>
	/// Column header holding its text and width in pixels. Index is assigned by
	/// ListHeaderCollection, not by the constructors.
	/// </summary>
	public class ListHeader 
	{
		#region Переменные
		/// <summary>
		///		Надпись в заголовке.
		/// </summary>
		private string hText;
		/// <summary>
		///		Ширина заголовка.
		/// </summary>
		private int width;
		/// <summary>
		///		Имя заголовка.
		/// </summary>
		private string name;
		/// <summary>
		///		Индекс заголовка.
		/// </summary>
		private int index;		
		#endregion
		/// <summary>
		///		Индекс.
		/// </summary>
		public int Index
		{
			get
			{
				return this.index;
			}
			set
			{
				this.index = value;
			}
		}
		/// <summary>
		///		Имя.
		/// </summary>
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}
		/// <summary>
		///		Надпись на заголовке.
		/// </summary>
		public string Text
		{
			get
			{
				return this.hText;
			}
			set
			{
				this.hText = value;
			}
		}
		/// <summary>
		///		Ширина заголовка.
		/// </summary>
		public int Width
		{
			get
			{
				return width;
			}
			set
			{
				width = value;
			}
		}
		public ListHeader()
		{
			hText = String.Empty;
			Name = "ListHeader";
			// Default column width is 60 pixels.
			this.width = 60;
		}		
		public ListHeader(string name, string text, int width)
		{
			hText = text;
			this.name = name;
			this.width = width;
		}
	}
}
