// <summary>Исключения библиотеки.</summary>
using System;

namespace qualenix.XQTesting {
	/// <summary>
	/// Исключения библиотеки.
	/// </summary>
	internal abstract class XQTestingException : Exception {
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		protected string _s;

		/// <summary>
		/// Сообщенеи об ошибке.
		/// </summary>
		public override string Message {
			get {
				// Message returns whatever the subclass stored in _s rather than the text passed
				// to the Exception base, which stays at its default.
				return this._s;
			}
		}

		/// <summary>
		/// Конструктор.
		/// </summary>
		protected XQTestingException() {
		}
	}

	/// <summary>
	/// Исключение, возникающее при попытке выполнить пустой запрос.
	/// </summary>
	internal class EmptyQueryException : XQTestingException {
		/// <summary>
		/// Конструктор.
		/// </summary>
		public EmptyQueryException() {
			// Thrown when a query with no text is started.
			this._s = "Нет текста запроса";
		}
	}

	/// <summary>
	/// Исключение, возникающее при ошибке выполнения запроса.
	/// </summary>
	internal class QueryErrorException : XQTestingException {
		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="error">Текст ошибки.</param>
		public QueryErrorException( string error ) {
			// The message is the query engine's error text as it stands.
			this._s = error;
		}
	}
}
