/*
 * Lists a remote folder in a repeater and can first log on from a QuickSend link in the query
 * string, keeping the "ql" value in session and passing "pwd" to the logon.
 */
using System;
using System.Web.UI.WebControls;
using SRT.Titan.Interop;

public class _Default : SRTPage
{
    protected Label OriginalName;
    protected Repeater FolderItems;

    protected override void OnPreInit(EventArgs e)
    {
        // A QuickSend link logs on before SRTPage checks the session.
        string quickLink = Request.QueryString["ql"];
        if (quickLink != null)
        {
            Session["QuickLink"] = quickLink;
            QuickLinkLogon(Request.QueryString["pwd"], true);
        }

        base.OnPreInit(e);
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        ServerAPIResult result;
        // Without a "path" query value, the root "/" is listed.
        FolderItems.DataSource = RemoteContentProvider.SelectDirectoryContent(this, ListFilter.NoFilter, Request.QueryString["path"] ?? "/", out result);
        FolderItems.DataBind();
        OriginalName.Text = (string)Session["DownloadOriginalFile"];
    }
}
