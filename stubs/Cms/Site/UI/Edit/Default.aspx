<%@ Page Language="C#" %>
<%@ Import Namespace="System.IO" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="EPiServer.Core" %>
<%@ Import Namespace="EPiServer.PlugIn" %>
<%-- Stand-in of the CMS edit mode: edits one property of each property type plug-in in the site's
     assemblies, its value kept in App_Data/EditPage.xml, and lists the edit-panel plug-ins, loading the
     chosen one (?plugin=name) by its Url. --%>
<script runat="server">
    static readonly string Store = HttpRuntime.AppDomainAppPath + "App_Data/EditPage.xml";
    PropertyData property;
    IPropertyControl editControl;

    static System.Collections.Generic.IEnumerable<Type> PlugIns<T>() where T : Attribute
    {
        return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => a.GetTypes())
            .Where(t => t.GetCustomAttributes(typeof(T), false).Length > 0);
    }

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        foreach (Type type in PlugIns<GuiPlugInAttribute>())
        {
            var plugIn = (GuiPlugInAttribute)type.GetCustomAttributes(typeof(GuiPlugInAttribute), false)[0];
            if (plugIn.Area != PlugInArea.EditPanel)
                continue;
            PlugInList.Controls.Add(new HyperLink { Text = plugIn.DisplayName, NavigateUrl = "?plugin=" + plugIn.DisplayName });
            if (Request.QueryString["plugin"] == plugIn.DisplayName)
            {
                Control control = LoadControl(plugIn.Url);
                control.ID = "PlugIn";
                PlugInPanel.Controls.Add(control);
            }
        }
        Type propertyType = PlugIns<PageDefinitionTypePlugInAttribute>().FirstOrDefault();
        if (propertyType != null && Request.QueryString["plugin"] == null)
        {
            property = (PropertyData)Activator.CreateInstance(propertyType);
            property.Value = File.Exists(Store) ? File.ReadAllText(Store) : null;
            editControl = property.CreatePropertyControl();
            editControl.RenderType = RenderType.Edit;
            PropertyPanel.Controls.Add((Control)editControl);
        }
        SaveButton.Visible = property != null;
    }

    protected void Save(object sender, EventArgs e)
    {
        editControl.ApplyChanges();
        File.WriteAllText(Store, (string)property.Value ?? "");
        StoredValue.Text = "Stored value: " + HttpUtility.HtmlEncode(property.Value);
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server"><title>Edit</title></head>
<body>
    <form id="EditForm" runat="server">
        <asp:ScriptManager ID="EditScriptManager" runat="server" />
        <asp:Panel ID="PlugInList" runat="server" />
        <asp:Panel ID="PropertyPanel" runat="server" />
        <asp:Button ID="SaveButton" Text="Save" OnClick="Save" runat="server" />
        <asp:Label ID="StoredValue" runat="server" />
        <asp:Panel ID="PlugInPanel" runat="server" />
    </form>
</body>
</html>
