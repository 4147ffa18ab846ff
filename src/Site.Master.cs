/*
 * Guards this layout's postbacks against cross-site request forgery and builds the navigation bar
 * from session values. Page_Init reuses a GUID token from the request cookie, or creates one and
 * sets it as a cookie. It ties the token to ViewStateUserKey and subscribes master_Page_PreLoad.
 * That handler stores the token and current user name in view state on the first request and
 * compares them on every postback, throwing when either differs. Page_Load then, on the first
 * request only, picks menu items from the session keys LEVELS, UserLogout, ULogin and session_flow
 * and writes the resulting HTML into lblMenu.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Data.SqlClient;
using System.Data.OleDb;
using Microsoft.AspNet.FriendlyUrls;
using Microsoft.AspNet.FriendlyUrls.Resolvers;

namespace edicenter
{
    public partial class SiteMaster : System.Web.UI.MasterPage
    {
        /// <summary>
        /// Used as both the cookie name and the view state key, so the value stored in view state
        /// is compared with the token from this request.
        /// </summary>
        private const string AntiXsrfTokenKey = "__AntiXsrfToken";
        /// <summary>
        /// View state key holding the user name seen when the page was first rendered, so a
        /// postback under a different identity fails validation.
        /// </summary>
        private const string AntiXsrfUserNameKey = "__AntiXsrfUserName";
        /// <summary>
        /// Token for the current request, set in Page_Init and read in master_Page_PreLoad; it
        /// lives only as long as this master page instance.
        /// </summary>
        private string _antiXsrfTokenValue;
        
        /// <summary>
        /// Runs during initialization, before view state is loaded, which is when ViewStateUserKey
        /// has to be assigned for it to be folded into the view state MAC.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            // The code below helps to protect against XSRF attacks
            var requestCookie = Request.Cookies[AntiXsrfTokenKey];
            // Receives the parsed value only so TryParse can act as a format check; the cookie
            // string itself is what gets reused.
            Guid requestCookieGuidValue;
            // A missing cookie, or one whose value is not a GUID, falls through to generating a
            // fresh token.
            if (requestCookie != null && Guid.TryParse(requestCookie.Value, out requestCookieGuidValue))
            {
                // Use the Anti-XSRF token from the cookie
                _antiXsrfTokenValue = requestCookie.Value;
                // Binding the token to ViewStateUserKey makes view state rendered under one token
                // fail its MAC check when posted back with another.
                Page.ViewStateUserKey = _antiXsrfTokenValue;
            }
            else
            {
                // Generate a new Anti-XSRF token and save to the cookie
                _antiXsrfTokenValue = Guid.NewGuid().ToString("N");
                // Format "N" gives 32 hex digits with no hyphens, which still passes Guid.TryParse
                // on the next request.
                Page.ViewStateUserKey = _antiXsrfTokenValue;

                // HttpOnly keeps client script from reading the cookie; no Expires is set, so it
                // is a session cookie.
                var responseCookie = new HttpCookie(AntiXsrfTokenKey)
                {
                    HttpOnly = true,
                    Value = _antiXsrfTokenValue
                };
                // Secure is added only when forms authentication requires SSL and this request
                // actually arrived over HTTPS, so over plain HTTP the cookie is still sent back.
                if (FormsAuthentication.RequireSSL && Request.IsSecureConnection)
                {
                    responseCookie.Secure = true;
                }
                // Set replaces any cookie of the same name already queued on this response.
                Response.Cookies.Set(responseCookie);
            }

            // PreLoad fires after view state is restored, so the handler can compare stored values
            // with this request's token.
            Page.PreLoad += master_Page_PreLoad;
        }

        /// <summary>
        /// Example: a page rendered anonymously stores an empty user name; if the user then signs
        /// in elsewhere and posts this page, the names differ and the request is rejected.
        /// </summary>
        protected void master_Page_PreLoad(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Set Anti-XSRF token
                ViewState[AntiXsrfTokenKey] = Page.ViewStateUserKey;
                // Anonymous requests fall back to an empty string, so the stored value is always a
                // string and the postback comparison is string against string.
                ViewState[AntiXsrfUserNameKey] = Context.User.Identity.Name ?? String.Empty;
            }
            else
            {
                // Validate the Anti-XSRF token
                if ((string)ViewState[AntiXsrfTokenKey] != _antiXsrfTokenValue
                    || (string)ViewState[AntiXsrfUserNameKey] != (Context.User.Identity.Name ?? String.Empty))
                {
                    // The exception is not caught here, so the postback stops before Page_Load or
                    // any control event handler runs.
                    throw new InvalidOperationException("Validation of Anti-XSRF token failed.");
                }
            }
        }
        /// <summary>
        /// Builds the menu HTML by string concatenation on the first request only. Label text is
        /// kept in view state, so postbacks show the same menu without rebuilding it.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Any exception while building is swallowed; lblMenu then keeps its markup text and
            // the page still renders.
            try
            {
                if (!IsPostBack)
                {
                    // The brand item always comes first. Every branch below appends items, and the
                    // closing tag is added once at the end.
                    string strMenu =
            "<ul class='nav navbar-nav'> <li><a class='navbar-brand' href='#'>EDI System</a></li>";
                    // Values are read through Convert.ToString, so a stored number 3 and the
                    // string "3" compare the same in the tests below.
                    if (Convert.ToString(Session["LEVELS"]) != null && Convert.ToString(Session["UserLogout"]) != null)
                    {
                        string strLevels = Convert.ToString(Session["LEVELS"]);
                        string strUserLogout = Convert.ToString(Session["UserLogout"]);
                        // Only a UserLogout value of exactly "1" gets a role menu; any other
                        // value, including empty, gets just Contact and Log out.
                        if (strUserLogout == "1")
                        {
                            // Level "3" has two variants chosen by login name, and both use the
                            // same session_flow to Back mapping.
                            if (strLevels == "3")
                            {
                                // The match is case-sensitive and made after trimming, so "
                                // admindev " gets the second variant but "AdminDev" gets this
                                // first one.
                                if (string.Compare(Convert.ToString(Session["ULogin"]).Trim(), "admindev") != 0)
                                {
                                    // The Back target comes from session_flow. For example,
                                    // plan_seq returns to plan_upload_item.aspx, and an unlisted
                                    // or empty value yields "#", which keeps the browser on the
                                    // current page.
                                    string stback = "";
                                    if (Convert.ToString(Session["session_flow"]) == "main")
                                        stback = "MainPage.aspx";
                                    else if (Convert.ToString(Session["session_flow"]) == "plan_home")
                                        stback = "plan_upload_home.aspx";
                                    else if (Convert.ToString(Session["session_flow"]) == "plan_item")
                                        stback = "plan_upload_home.aspx";
                                    else if (Convert.ToString(Session["session_flow"]) == "plan_seq")
                                        stback = "plan_upload_item.aspx";
                                    else if (Convert.ToString(Session["session_flow"]) == "plan_mrp_label")
                                        stback = "plan_upload_home.aspx";
                                    else if (Convert.ToString(Session["session_flow"]) == "plan_mrp_label_seq")
                                        stback = "plan_mrp_label.aspx";
                                    else
                                        stback = "#";

                                    // Shows the login name in brackets as the second item; its
                                    // href is "#", so it does not navigate.
                                    strMenu += "<li><a href='#'>[" + Convert.ToString(Session["ULogin"]) + "]</span></li>";
                                    strMenu += "<li><a href='" + stback + "'><span class='glyphicon glyphicon-circle-arrow-left' aria-hidden='true'></span> Back</a></li>";
                                    strMenu += "<li><a href='MainPage.aspx'><span class='glyphicon glyphicon-home' aria-hidden='true'></span> Home</a></li>";
                                    // This variant offers Change Password and no Manage Login; the
                                    // admindev variant below is the reverse.
                                    strMenu += "<li><a href='editor_changepassword.aspx'><span class='glyphicon glyphicon-lock' aria-hidden='true'></span> Change Password</a></li>";
                                    strMenu += "<li><a href='plan_upload_home.aspx'><span class='glyphicon glyphicon-list-alt' aria-hidden='true'></span> Plan Release</a></li>";
                                    strMenu += "<li><a href='report_plan_mrp.aspx'><span class='glyphicon glyphicon-export' aria-hidden='true'></span> Plan Report</a></li>";
                                    strMenu += "<li><a href='report_invoice_mrp.aspx'><span class='glyphicon glyphicon-export' aria-hidden='true'></span> Invoice Report</a></li>";
                                    strMenu += "<li><a href='DeliveryReport.aspx'><span class='glyphicon glyphicon-export' aria-hidden='true'></span> Delivery Report</a></li>";
                                    strMenu += "<li><a href='download_sa.aspx'><span class='glyphicon glyphicon-download-alt' aria-hidden='true'></span> Download SA Order</a></li>";
                                    strMenu += "<li><a href='email.aspx'><span class='glyphicon glyphicon-send' aria-hidden='true'></span> Email</a></li>";
                                    strMenu += "<li><a href='Contact.aspx'><span class='glyphicon glyphicon-envelope' aria-hidden='true'></span> Contact</a></li>";
                                    // In every branch Log out is the last item, with Contact
                                    // immediately before it.
                                    strMenu += "<li><a href='Logout.aspx'><span class='glyphicon glyphicon-log-out' aria-hidden='true'></span> Log out</a></li>";
                                }
                                else
                                {
                                    // Same session_flow to Back mapping as the branch above, so a
                                    // change to one has to be copied to the other for the two
                                    // variants to agree.
                                    string stback = "";
                                    if (Convert.ToString(Session["session_flow"]) == "main")
                                        stback = "MainPage.aspx";
                                    else if (Convert.ToString(Session["session_flow"]) == "plan_home")
                                        stback = "plan_upload_home.aspx";
                                    else if (Convert.ToString(Session["session_flow"]) == "plan_item")
                                        stback = "plan_upload_home.aspx";
                                    else if (Convert.ToString(Session["session_flow"]) == "plan_seq")
                                        stback = "plan_upload_item.aspx";
                                    else if (Convert.ToString(Session["session_flow"]) == "plan_mrp_label")
                                        stback = "plan_upload_home.aspx";
                                    else if (Convert.ToString(Session["session_flow"]) == "plan_mrp_label_seq")
                                        stback = "plan_mrp_label.aspx";
                                    else
                                        stback = "#";

                                    strMenu += "<li><a href='#'>[" + Convert.ToString(Session["ULogin"]) + "]</span></li>";
                                    strMenu += "<li><a href='" + stback + "'><span class='glyphicon glyphicon-circle-arrow-left' aria-hidden='true'></span> Back</a></li>";
                                    strMenu += "<li><a href='MainPage.aspx'><span class='glyphicon glyphicon-home' aria-hidden='true'></span> Home</a></li>";
                                    strMenu += "<li><a href='plan_upload_home.aspx'><span class='glyphicon glyphicon-list-alt' aria-hidden='true'></span> Plan Release</a></li>";
                                    strMenu += "<li><a href='report_plan_mrp.aspx'><span class='glyphicon glyphicon-export' aria-hidden='true'></span> Plan Report</a></li>";
                                    strMenu += "<li><a href='report_invoice_mrp.aspx'><span class='glyphicon glyphicon-export' aria-hidden='true'></span> Invoice Report</a></li>";
                                    strMenu += "<li><a href='DeliveryReport.aspx'><span class='glyphicon glyphicon-export' aria-hidden='true'></span> Delivery Report</a></li>";
                                    strMenu += "<li><a href='download_sa.aspx'><span class='glyphicon glyphicon-download-alt' aria-hidden='true'></span> Download SA Order</a></li>";
                                    // Manage Login appears only in this admindev variant of level
                                    // "3".
                                    strMenu += "<li><a href='manageUser.aspx'><span class='glyphicon glyphicon-book' aria-hidden='true'></span> Manage Login</a></li>";
                                    strMenu += "<li><a href='email.aspx'><span class='glyphicon glyphicon-send' aria-hidden='true'></span> Email</a></li>";
                                    strMenu += "<li><a href='Contact.aspx'><span class='glyphicon glyphicon-envelope' aria-hidden='true'></span> Contact</a></li>";
                                    strMenu += "<li><a href='Logout.aspx'><span class='glyphicon glyphicon-log-out' aria-hidden='true'></span> Log out</a></li>";
                                }
                            }
                            else if (strLevels == "1")
                            {
                                // Level "1" uses the approve pages. For example, approve_seq goes
                                // back to plan_approve_item.aspx, while approve_item and
                                // plan_mgr_label both go back to plan_approve_home.aspx.
                                string stback = "";
                                if (Convert.ToString(Session["session_flow"]) == "main")
                                    stback = "MainPage.aspx";
                                else if (Convert.ToString(Session["session_flow"]) == "approve_home")
                                    stback = "plan_approve_home.aspx";
                                else if (Convert.ToString(Session["session_flow"]) == "approve_item")
                                    stback = "plan_approve_home.aspx";
                                else if (Convert.ToString(Session["session_flow"]) == "approve_seq")
                                    stback = "plan_approve_item.aspx";
                                else if (Convert.ToString(Session["session_flow"]) == "plan_mgr_label")
                                    stback = "plan_approve_home.aspx";
                                else if (Convert.ToString(Session["session_flow"]) == "plan_mgr_label_seq")
                                    stback = "plan_mgr_label.aspx";
                                else
                                    stback = "#";

                                strMenu += "<li><a href='#'>[" + Convert.ToString(Session["ULogin"]) + "]</span></li>";
                                strMenu += "<li><a href='" + stback + "'><span class='glyphicon glyphicon-circle-arrow-left' aria-hidden='true'></span> Back</a></li>";
                                strMenu += "<li><a href='MainPage.aspx'><span class='glyphicon glyphicon-home' aria-hidden='true'></span> Home</a></li>";
                                strMenu += "<li><a href='editor_changepassword.aspx'><span class='glyphicon glyphicon-lock' aria-hidden='true'></span> Change Password</a></li>";
                                // The main task link for this level is plan_approve_home.aspx, and
                                // no Email or Manage Login item is added.
                                strMenu += "<li><a href='plan_approve_home.aspx'><span class='glyphicon glyphicon-list-alt' aria-hidden='true'></span> Plan Approve</a></li>";
                                strMenu += "<li><a href='report_plan_mrp.aspx'><span class='glyphicon glyphicon-export' aria-hidden='true'></span> Plan Report</a></li>";
                                strMenu += "<li><a href='report_invoice_mrp.aspx'><span class='glyphicon glyphicon-export' aria-hidden='true'></span> Invoice Report</a></li>";
                                strMenu += "<li><a href='DeliveryReport.aspx'><span class='glyphicon glyphicon-export' aria-hidden='true'></span> Delivery Report</a></li>";
                                strMenu += "<li><a href='download_sa.aspx'><span class='glyphicon glyphicon-download-alt' aria-hidden='true'></span> Download SA Order</a></li>";
                                strMenu += "<li><a href='Contact.aspx'><span class='glyphicon glyphicon-envelope' aria-hidden='true'></span> Contact</a></li>";
                                strMenu += "<li><a href='Logout.aspx'><span class='glyphicon glyphicon-log-out' aria-hidden='true'></span> Log out</a></li>";
                            }
                            else if (strLevels == "2")
                            {
                               
                                    // Level "2" uses the buyer pages: plan_buyer_seq returns to
                                    // plan_buyer_item.aspx, and plan_pc_label_seq returns to
                                    // plan_pc_label.aspx.
                                    string stback = "";
                                    if (Convert.ToString(Session["session_flow"]) == "main")
                                        stback = "MainPage.aspx";
                                    else if (Convert.ToString(Session["session_flow"]) == "plan_buyer_home")
                                        stback = "plan_buyer_home.aspx";
                                    else if (Convert.ToString(Session["session_flow"]) == "plan_buyer_item")
                                        stback = "plan_buyer_home.aspx";
                                    else if (Convert.ToString(Session["session_flow"]) == "plan_buyer_seq")
                                        stback = "plan_buyer_item.aspx";
                                    else if (Convert.ToString(Session["session_flow"]) == "plan_pc_label")
                                        stback = "plan_buyer_home.aspx";
                                    else if (Convert.ToString(Session["session_flow"]) == "plan_pc_label_seq")
                                        stback = "plan_pc_label.aspx";
                                    else
                                        stback = "#";

                                    strMenu += "<li><a href='#'>[" + Convert.ToString(Session["ULogin"]) + "]</span></li>";
                                    strMenu += "<li><a href='" + stback + "'><span class='glyphicon glyphicon-circle-arrow-left' aria-hidden='true'></span> Back</a></li>";
                                    strMenu += "<li><a href='MainPage.aspx'><span class='glyphicon glyphicon-home' aria-hidden='true'></span> Home</a></li>";
                                    strMenu += "<li><a href='editor_changepassword.aspx'><span class='glyphicon glyphicon-lock' aria-hidden='true'></span> Change Password</a></li>";
                                    // Labelled Plan Approve like level "1", but this link leads to
                                    // plan_buyer_home.aspx.
                                    strMenu += "<li><a href='plan_buyer_home.aspx'><span class='glyphicon glyphicon-list-alt' aria-hidden='true'></span> Plan Approve</a></li>";
                                    strMenu += "<li><a href='report_plan_mrp.aspx'><span class='glyphicon glyphicon-export' aria-hidden='true'></span> Plan Report</a></li>";
                                    strMenu += "<li><a href='report_invoice_mrp.aspx'><span class='glyphicon glyphicon-export' aria-hidden='true'></span> Invoice Report</a></li>";
                                    strMenu += "<li><a href='DeliveryReport.aspx'><span class='glyphicon glyphicon-export' aria-hidden='true'></span> Delivery Report</a></li>";
                                    strMenu += "<li><a href='download_sa.aspx'><span class='glyphicon glyphicon-download-alt' aria-hidden='true'></span> Download SA Order</a></li>";
                                    strMenu += "<li><a href='Contact.aspx'><span class='glyphicon glyphicon-envelope' aria-hidden='true'></span> Contact</a></li>";
                                    strMenu += "<li><a href='Logout.aspx'><span class='glyphicon glyphicon-log-out' aria-hidden='true'></span> Log out</a></li>";
                            }
                            else
                            {
                                // Any LEVELS value other than "1", "2" or "3", including "0" and
                                // empty, lands here and gets the vendor menu.
                                string stback = "";
                                    // Vendor flows: plan_order and plan_vender_label go back to
                                    // plan_order_home_new.aspx, and plan_invoice returns to
                                    // plan_invoice_item.aspx.
                                    if (Convert.ToString(Session["session_flow"]) == "main")
                                        stback = "MainPage.aspx";
                                    else if (Convert.ToString(Session["session_flow"]) == "plan_order_home_new")
                                        stback = "plan_order_home_new.aspx";
                                    else if (Convert.ToString(Session["session_flow"]) == "plan_order")
                                        stback = "plan_order_home_new.aspx";
                                    else if (Convert.ToString(Session["session_flow"]) == "plan_vender_label")
                                        stback = "plan_order_home_new.aspx";
                                    else if (Convert.ToString(Session["session_flow"]) == "plan_vender_label_seql")
                                        stback = "plan_vender_label.aspx";
                                    else if (Convert.ToString(Session["session_flow"]) == "plan_invoice_home")
                                        stback = "plan_invoice_home.aspx";
                                    else if (Convert.ToString(Session["session_flow"]) == "plan_invoice_item")
                                        stback = "plan_invoice_home.aspx";
                                    else if (Convert.ToString(Session["session_flow"]) == "plan_invoice")
                                        stback = "plan_invoice_item.aspx";
                                    else
                                        stback = "#";

                                    strMenu += "<li><a href='#'>[" + Convert.ToString(Session["ULogin"]) + "]</span></li>";
                                    strMenu += "<li><a href='" + stback + "'><span class='glyphicon glyphicon-circle-arrow-left' aria-hidden='true'></span> Back</a></li>";
                                    strMenu += "<li><a href='MainPage.aspx'><span class='glyphicon glyphicon-home' aria-hidden='true'></span> Home</a></li>";
                                    // Vendors change their password on vender_changepassword.aspx.
                                    // That page only admits sessions with LEVELS "0" and TYPES "P"
                                    // and sends any other session reaching this branch to
                                    // Default.aspx.
                                    strMenu += "<li><a href='vender_changepassword.aspx'><span class='glyphicon glyphicon-lock' aria-hidden='true'></span> Change Password</a></li>";
                                    strMenu += "<li><a href='plan_order_home_new.aspx'><span class='glyphicon glyphicon-list-alt' aria-hidden='true'></span> Plan Forecast & Firm</a></li>";
                                    // Reports here use the vendor pages rather than the _mrp pages
                                    // used by the other levels.
                                    strMenu += "<li><a href='report_plan_vender.aspx'><span class='glyphicon glyphicon-export' aria-hidden='true'></span> Plan Report</a></li>";
                                    strMenu += "<li><a href='plan_invoice_home.aspx'><span class='glyphicon glyphicon-credit-card' aria-hidden='true'></span> Insert Invoice</a></li>";
                                    strMenu += "<li><a href='report_invoice_vender.aspx'><span class='glyphicon glyphicon-download-alt' aria-hidden='true'></span> Invoice Report</a></li>";
                                    strMenu += "<li><a href='download_sa_vender.aspx'><span class='glyphicon glyphicon-download-alt' aria-hidden='true'></span> Download SA Order</a></li>";
                                    strMenu += "<li><a href='Contact.aspx'><span class='glyphicon glyphicon-envelope' aria-hidden='true'></span> Contact</a></li>";
                                    strMenu += "<li><a href='Logout.aspx'><span class='glyphicon glyphicon-log-out' aria-hidden='true'></span> Log out</a></li>";
                            }
                        }
                        else
                        {
                            // A session whose UserLogout is not "1" gets only Contact and Log out.
                            strMenu += "<li><a href='Contact.aspx'><span class='glyphicon glyphicon-envelope' aria-hidden='true'></span> Contact</a></li>";
                            strMenu += "<li><a href='Logout.aspx'><span class='glyphicon glyphicon-log-out' aria-hidden='true'></span> Log out</a></li>";
                        }
                    }
                    else
                    {
                        strMenu += "<li><a href='Contact.aspx'><span class='glyphicon glyphicon-envelope' aria-hidden='true'></span> Contact</a></li>";
                        strMenu += "<li><a href='Logout.aspx'><span class='glyphicon glyphicon-log-out' aria-hidden='true'></span> Log out</a></li>";
                    }
                    // The closing tag is appended once, after whichever branch ran.
                    strMenu += "</ul>";
                    // A Label renders Text as raw markup, so the concatenated HTML becomes the
                    // navigation list exactly as written.
                    lblMenu.Text = strMenu;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Handler for a logout event carrying LoginCancelEventArgs; it never sets Cancel, so the
        /// logout proceeds.
        /// </summary>
        protected void Unnamed_LoggingOut(object sender, LoginCancelEventArgs e)
        {
            // Clears the sign-in held by the OWIN authentication middleware for this request.
            Context.GetOwinContext().Authentication.SignOut();
        }
    }
}
