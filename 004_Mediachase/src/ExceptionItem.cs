using System;

namespace Mediachase
{
	/// <summary>
	/// Represents one recorded error of the exception list
	/// </summary>
	internal class ExceptionItem
	{
		/// <summary>
		/// Gets or sets the header.
		/// </summary>
		public string Header { get; set; }

		/// <summary>
		/// Gets or sets the exception.
		/// </summary>
		public Exception exception { get; set; }

		/// <summary>
		/// Gets or sets the time the error was recorded.
		/// </summary>
		public DateTime timeStamp { get; set; }

		/// <summary>
		/// Gets or sets the suggestion.
		/// </summary>
		public string Suggestion { get; set; }

		/// <summary>
		/// Gets or sets the SQL.
		/// </summary>
		public string SQL { get; set; }
	}
}
