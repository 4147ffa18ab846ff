<%@ Application Language="C#" %>
<script runat="server">
    // Host shim for Mono 6.8 (see README): a thread abort that Response.End/Redirect requested can
    // still be pending on its thread-pool thread when the request ends, and would fire in whatever
    // that thread runs next. It is cleared here.
    protected void Application_EndRequest(object sender, EventArgs e)
    {
        if ((System.Threading.Thread.CurrentThread.ThreadState & System.Threading.ThreadState.AbortRequested) != 0)
            System.Threading.Thread.ResetAbort();
    }
</script>
