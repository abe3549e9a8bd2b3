<%@ Page Language="C#" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.WebControls" %>
<script runat="server">
// The host's item forms: ?List=&ID=&mode=New|Edit|Display shows each column's FieldRenderingControl; Save
// puts each control's Value on the item and shows the message when the item refuses it.
List<BaseFieldControl> controls = new List<BaseFieldControl>();

protected override void OnInit(EventArgs e)
{
    base.OnInit(e);
    SPControlMode mode = (SPControlMode)Enum.Parse(typeof(SPControlMode), Request.QueryString["mode"]);
    foreach (SPField field in SPContext.Current.List.Fields)
    {
        BaseFieldControl control = field.FieldRenderingControl;
        control.ID = "Field" + controls.Count;
        control.ControlMode = mode;
        Fields.Controls.Add(new LiteralControl("<p>" + HttpUtility.HtmlEncode(field.InternalName) + ": "));
        Fields.Controls.Add(control);
        controls.Add(control);
    }
    SaveButton.Visible = mode != SPControlMode.Display;
}

void Save(object sender, EventArgs e)
{
    SPListItem item = SPContext.Current.Item;
    foreach (BaseFieldControl control in controls) item[control.FieldName] = control.Value;
    try
    {
        item.Update();
    }
    catch (SPFieldValidationException ex)
    {
        Message.Text = ex.Message;
        return;
    }
    Response.Redirect("item.aspx?List=" + SPContext.Current.List.ID + "&ID=" + item.ID + "&mode=Display");
}
</script>
<html>
<body>
<form runat="server">
  <h3><%: SPContext.Current.List.Title %> <%: SPContext.Current.Item["Title"] %></h3>
  <asp:PlaceHolder ID="Fields" runat="server" />
  <p><asp:Label ID="Message" ForeColor="Red" runat="server" /></p>
  <asp:Button ID="SaveButton" Text="Save" OnClick="Save" runat="server" />
  <p><a href="default.aspx">Back</a></p>
</form>
</body>
</html>
