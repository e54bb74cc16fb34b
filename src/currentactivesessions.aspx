<%@ Page Language="C#" Async="true" AutoEventWireup="true" Inherits="CurrentActiveSessions" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Active Sessions</title>
    <link id="cssPerProduct" runat="server" rel="stylesheet" type="text/css" />
    <link id="stylePerProduct" runat="server" rel="stylesheet" type="text/css" />
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="smActiveSessions" runat="server" />
        <div id="dvTitle" runat="server" class="title">Active Sessions</div>
        <div id="divSession" runat="server" class="current-session">
            Current Session
            <asp:Label ID="lblCurSessChannel" runat="server" />
            <br /><asp:Label ID="lblCurSessIPAddress" runat="server" />
            <br /><asp:Label ID="lblLastLogin" runat="server" />
        </div>
        <div id="divLoginSessionNotAvailable" runat="server" class="message">Login session not available.</div>
        <div class="other-sessions">
            Other Sessions
            <asp:Repeater ID="RepSessions" runat="server" OnItemCommand="RepSessions_ItemCommand">
                <ItemTemplate>
                    <div class="session">
                        <span class="channel"><%# Eval("sChannel") %></span>
                        <span class="ip">IP Address:<%# Eval("sIPAddress") %></span>
                        <span class="last-update">Last Update:<%# Eval("sFormattedLastUpdateTime") %></span>
                        <asp:HiddenField ID="hfSessionId" runat="server" Value='<%# Eval("sSessionId") %>' />
                        <asp:HiddenField ID="hdnProduct" runat="server" Value='<%# Eval("sProduct") %>' />
                        <asp:LinkButton ID="lnkLogout" runat="server" CommandName="Logout" Text="Logout" />
                    </div>
                </ItemTemplate>
            </asp:Repeater>
            <div id="div_nodata" runat="server" class="message">No other active session.</div>
            <asp:LinkButton ID="lnkBtnLogout" runat="server" OnClick="lnkBtnLogout_Click" Text="Logout all other sessions" />
        </div>
    </form>
</body>
</html>
