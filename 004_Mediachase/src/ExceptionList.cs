using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Mediachase
{
	/// <summary>
	/// Represents exception list
	/// </summary>
	internal static class ExceptionList
	{
		/// <summary>
		/// A single static list shared by the whole process; entries stay until ClearAll, and
		/// BindingList raises change events so a bound grid refreshes as errors arrive.
		/// </summary>
		private static BindingList<ExceptionItem> errors = new BindingList<ExceptionItem>();

		/// <summary>
		/// Adds the specified exception item.
		/// </summary>
		/// <param name="exceptionItem">The exception item.</param>
		public static void Add(ExceptionItem exceptionItem)
		{
			errors.Add(exceptionItem);
		}

		/// <summary>
		/// Adds the specified exception item.
		/// </summary>
		/// <param name="Header">The header.</param>
		/// <param name="exception">The exception.</param>
		public static void Add(string Header, Exception exception)
		{
			ExceptionItem item = new ExceptionItem();
			item.Header = Header;
			item.exception = exception;
			// The time is taken here, at the moment of recording, in local time rather than UTC.
			item.timeStamp = DateTime.Now;
			// All overloads funnel through Add(ExceptionItem), so entries keep the order they were
			// recorded in.
			ExceptionList.Add(item);
		}
		/// <summary>
		/// Adds the specified Header.
		/// </summary>
		/// <param name="Header">The header.</param>
		/// <param name="exception">The exception.</param>
		/// <param name="Suggestion">The suggestion.</param>
		public static void Add(string Header, Exception exception, string Suggestion)
		{
			ExceptionItem item = new ExceptionItem();
			item.Header = Header;
			item.exception = exception;
			item.timeStamp = DateTime.Now;
			item.Suggestion = Suggestion;
			ExceptionList.Add(item);
		}

		/// <summary>
		/// Adds the specified header.
		/// </summary>
		/// <param name="Header">The header.</param>
		/// <param name="exception">The exception.</param>
		/// <param name="Suggestion">The suggestion.</param>
		/// <param name="SQL">The SQL.</param>
		public static void Add(string Header, Exception exception, string Suggestion, string SQL)
		{
			ExceptionItem item = new ExceptionItem();
			item.Header = Header;
			item.exception = exception;
			item.timeStamp = DateTime.Now;
			item.Suggestion = Suggestion;
			item.SQL = SQL;
			ExceptionList.Add(item);
		}
		
		/// <summary>
		/// Clear all exceptions in stack
		/// </summary>
		public static void ClearAll()
		{
			errors.Clear();
		}
		/// <summary>
		/// Determines whether this instance has errors.
		/// </summary>
		/// <returns>
		/// 	<c>true</c> if this instance has errors; otherwise, <c>false</c>.
		/// </returns>
		public static bool HasErrors()
		{
            // An empty list means no errors; any entry counts, even one with a null exception.
            return errors.Count > 0;
		}
		/// <summary>
		/// Return List of Errors
		/// </summary>
		/// <returns></returns>
		public static BindingList<ExceptionItem> GetErrors
		{
			get
			{
				// The live list itself is returned, not a copy, so anything a caller adds or
				// removes shows in every bound view and in HasErrors.
				return errors;
			}
		}
	}
}
