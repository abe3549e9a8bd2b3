<%@ Control Language="C#" Inherits="CustomLookupFieldWithAJAX.CustomLookupFieldEditor, CustomLookupFieldWithAJAX" %>
<p>Source list <asp:DropDownList ID="TargetLookupList" runat="server" /></p>
<p>Number of suggestions <asp:TextBox ID="ItemLimitControl" runat="server" /></p>
<p>Characters typed before suggesting <asp:TextBox ID="PrefixControl" runat="server" /></p>
