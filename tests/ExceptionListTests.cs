/*
 * Checks that the static ExceptionList keeps added errors in the order they were added, that each
 * Add overload fills its own fields, and that ClearAll empties the list. Because the list is
 * static and shared, the test clears it first so errors left by other code do not count.
 */
using System;
using Mediachase;
using Xunit;

namespace Tests
{
	public class ExceptionListTests
	{
		[Fact]
		public void RecordsListsAndClearsErrors()
		{
			ExceptionList.ClearAll();
			Assert.False(ExceptionList.HasErrors());

			var error = new InvalidOperationException("boom");
			ExceptionList.Add("one", error);
			ExceptionList.Add("two", error, "retry");
			ExceptionList.Add("three", error, "check", "SELECT 1");
			ExceptionList.Add(new ExceptionItem { Header = "four" });

			Assert.True(ExceptionList.HasErrors());
			var items = ExceptionList.GetErrors;
			Assert.Equal(new[] { "one", "two", "three", "four" }, new[] { items[0].Header, items[1].Header, items[2].Header, items[3].Header });
			Assert.Same(error, items[0].exception);
			// Add stamps each item with a time, so the timestamp is not the default value.
			Assert.NotEqual(default(DateTime), items[0].timeStamp);
			Assert.Equal("retry", items[1].Suggestion);
			Assert.Equal("SELECT 1", items[2].SQL);

			ExceptionList.ClearAll();
			Assert.False(ExceptionList.HasErrors());
		}
	}
}
