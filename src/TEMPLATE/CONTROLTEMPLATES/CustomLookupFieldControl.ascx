<%@ Control Language="C#" %>
<%@ Register TagPrefix="SharePoint" Assembly="Microsoft.SharePoint" Namespace="Microsoft.SharePoint.WebControls" %>
<SharePoint:RenderingTemplate ID="CustomLookupFieldControl" runat="server">
  <Template>
    <asp:TextBox ID="LookupValue" runat="server" />
    <asp:TextBox ID="LookupHiddenValue" runat="server" />
    <asp:Label ID="ErrorLabel" runat="server" ForeColor="Red" />
    <script type="text/javascript">
      // Makes typed text safe inside the CAML query of the SOAP request.
      function CAMLCompliant(text) {
        return text.replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;').replace(/"/g, '&quot;').replace(/'/g, '&apos;');
      }
      // Mouse over and out on a suggestion cell; the IE forms get the cell from the event.
      function ChangeBackGround() { this.style.backgroundColor = '#cde'; }
      function ResetBackGround() { this.style.backgroundColor = ''; }
      function ChangeBackGroundIE(event) { ChangeBackGround.call(event.srcElement); }
      function ResetBackGroundIE(event) { ResetBackGround.call(event.srcElement); }
    </script>
  </Template>
</SharePoint:RenderingTemplate>
