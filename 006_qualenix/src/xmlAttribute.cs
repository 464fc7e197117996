using System;



namespace qualenix
{
	/// <summary>
	/// Представляет атрибут XML

	/// </summary>
	public sealed class xmlAttribute : xmlNode
	{
		#region constructor, destructor
		/// <summary>
		/// конструктор на основании указателя и документа
		/// </summary>

		public xmlAttribute(IntPtr node, xmlDocument document) : base(node, document) { }

		/// <summary>
		/// конструктор копирования
		/// </summary>

		public xmlAttribute(xmlAttribute toCopy) : base(toCopy) { }

		/// <summary>
		/// Runs the non-disposing path when the attribute was never disposed explicitly.
		/// </summary>
		~xmlAttribute() { this.Dispose(false); }
		
		#endregion
		
		#region public

		/// <summary>
		/// возвращает пустую строку
		/// </summary>

		public override string InnerXml { get { return string.Empty; } }

		/// <summary>
		/// возвращает xpath до атрибута
		/// </summary>

		public override string Path { get { return _path ?? (_path = "@" + this.Name); } }

		/// <summary>
		/// Direct cast: throws InvalidCastException when the parent node is not an xmlElement.
		/// </summary>
		public xmlElement ParentElement { get { return (xmlElement)this.ParentNode; } }

		/// <summary>
		/// устанавливает значение атрибута
		/// </summary>
		/// <param name="value">значение, которое нужно установить </param>

		public void SetValue(object value) { this.Value = Utils.ObjectToString(value); }
		#endregion
	}
}
