<%@ Page Language="C#" %>
<%@ Register TagPrefix="rt" Namespace="RalriTix.DatePicker" Assembly="RalriTix.DatePicker" %>
<script runat="server">
    void First_SelectionChanged(object sender, EventArgs e)
    {
        lblResult.Text = "Picked: " + First.DateValue.ToString("d");
    }

    void Submit_Click(object sender, EventArgs e)
    {
        lblResult.Text = "First: " + First.DateValue + "<br />Second: " + Second.DateValue;
    }
</script>
<html>
<head><title>DatePicker example</title></head>
<body>
    <form id="form1" runat="server">
        <div>
            First (DisplayRight):
            <rt:DatePicker ID="First" runat="server" OnSelectionChanged="First_SelectionChanged" />
            <asp:RequiredFieldValidator ID="FirstRequired" runat="server" ControlToValidate="First"
                ErrorMessage="Enter or pick a date in the first box." />
        </div>
        <div>
            Second (DisplayBelow, yyyy-MM-dd, own look):
            <rt:DatePicker ID="Second" runat="server" CalendarPosition="DisplayBelow"
                CustomFormatString="yyyy-MM-dd" ApplyDefaultStyle="false" />
        </div>
        <div><asp:Button ID="Submit" runat="server" Text="Submit" OnClick="Submit_Click" /></div>
        <div><asp:Label ID="lblResult" runat="server" /></div>
    </form>
</body>
</html>
