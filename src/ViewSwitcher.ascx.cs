/*
 * User control that shows a link to switch between the mobile and desktop views of ASP.NET
 * Friendly URLs. Page_Load records the current and alternate view names and builds SwitchUrl for
 * the markup to use.
 */
using System;
using System.Web;
using System.Web.Routing;
using Microsoft.AspNet.FriendlyUrls.Resolvers;

namespace edicenter
{
    public partial class ViewSwitcher : System.Web.UI.UserControl
    {
        protected string CurrentView { get; private set; }
        protected string AlternateView { get; private set; }
        protected string SwitchUrl { get; private set; }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            bool isMobile = WebFormsFriendlyUrlResolver.IsMobileView(new HttpContextWrapper(Context));
            CurrentView = isMobile ? "Mobile" : "Desktop";
            AlternateView = isMobile ? "Desktop" : "Mobile";

            // Gets current route
            string routeName = "AspNet.FriendlyUrls.SwitchView";
            RouteBase route = RouteTable.Routes[routeName];
            // Without the SwitchView route no switch URL can be built, so the control hides
            // itself.
            if (route == null)
            {
                Visible = false;    // get rid of the View Switcher if the route is not registered
            }
            else
            {
                // fallback = true is passed to the route along with the target view.
                string url = GetRouteUrl(routeName, new { view = AlternateView, fallback = true });
                // The encoded raw URL of this request is sent as ReturnUrl, so the user can come
                // back to the same page after switching.
                url = url + "?ReturnUrl=" + HttpUtility.UrlEncode(Request.RawUrl);
                SwitchUrl = url;
            }
        }
    }
}
