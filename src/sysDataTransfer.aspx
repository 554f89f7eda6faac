<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="sysDataTransfer.aspx.cs" Inherits="sysDataTransfer.sysDataTransfer" %>

<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>資料結轉</title>
</head>
<body>
    <form id="form1" runat="server">
        來源年度 <asp:TextBox ID="txt_syear" runat="server" />
        目的年度 <asp:TextBox ID="txt_dyear" runat="server" />
        <asp:Button ID="Button1" runat="server" Text="結轉" OnClick="Button1_Click" />
        <asp:Label ID="ShowMsg" runat="server" />
        <asp:GridView ID="GridView1" runat="server" DataKeyNames="tsfTableID" OnRowCreated="GridView1_RowCreated">
            <Columns>
                <asp:TemplateField HeaderText="結轉">
                    <ItemTemplate><asp:CheckBox ID="chkSelect" runat="server" /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="覆蓋">
                    <ItemTemplate><asp:CheckBox ID="chkOver" runat="server" /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                    <ItemTemplate><asp:Label ID="lab_msg" runat="server" /></ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>
    </form>
</body>
</html>
