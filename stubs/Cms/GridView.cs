// Part of the web host, not of the CMS: Mono's GridView reads the CommandArgument of its own commands (Edit,
// Update, Delete, Cancel) as the row's index, where .NET takes the index of the row the button is in. The host
// site's web.config maps asp:GridView onto this class, which gives .NET's behaviour: RowCommand sees the
// button's own argument, and the grid's command then gets the row's index.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace CmsHost
{
	public class RowIndexGridView : GridView
	{
		bool _rowCommandRaised;

		protected override bool OnBubbleEvent(object source, EventArgs e)
		{
			var args = e as GridViewCommandEventArgs;
			var control = args == null ? null : args.CommandSource as Control;
			var row = control == null ? null : control.NamingContainer as GridViewRow;
			int index;
			if (row == null || !(args.CommandArgument is string) || int.TryParse((string)args.CommandArgument, out index))
				return base.OnBubbleEvent(source, e);
			var button = args.CommandSource as IButtonControl;
			if (button != null && button.CausesValidation)
				Page.Validate(button.ValidationGroup);
			OnRowCommand(args);
			_rowCommandRaised = true;
			try
			{
				return base.OnBubbleEvent(source, new GridViewCommandEventArgs(row, args.CommandSource, new CommandEventArgs(args.CommandName, row.RowIndex.ToString())));
			}
			finally
			{
				_rowCommandRaised = false;
			}
		}

		protected override void OnRowCommand(GridViewCommandEventArgs e)
		{
			if (!_rowCommandRaised)
				base.OnRowCommand(e);
		}
	}
}
