<%@ Application Language="C#" %>
<script runat="server">
    // Host shim for Mono 6.8 (see README): an abort that Response.End/Redirect requested twice in
    // one request stays pending on its thread-pool thread and fires in whatever that thread runs
    // next. It is cleared when the request ends.
    protected void Application_EndRequest(object sender, EventArgs e)
    {
        if ((System.Threading.Thread.CurrentThread.ThreadState & System.Threading.ThreadState.AbortRequested) != 0)
            System.Threading.Thread.ResetAbort();
    }
</script>
