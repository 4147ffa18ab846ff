// Stand-in for ASP.NET Identity, OWIN and FriendlyUrls (a sign-in service is not rebuilt): only
// the members the portal's template files (Models/*, Site.Master, ViewSwitcher) name. The portal
// logs users in through its own tables and the session, so nothing here signs anyone in.
using System.Data.Entity;
using System.Web;

namespace Microsoft.AspNet.Identity
{
    public interface IUserStore<TUser> where TUser : class
    {
    }

    public class UserManager<TUser> where TUser : class
    {
        public UserManager(IUserStore<TUser> store)
        {
            Store = store;
        }

        protected IUserStore<TUser> Store { get; private set; }
    }
}

namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class IdentityUser
    {
        public string Id { get; set; }
        public string UserName { get; set; }
    }

    public class IdentityDbContext<TUser> : DbContext where TUser : IdentityUser
    {
        public IdentityDbContext(string nameOrConnectionString) : base(nameOrConnectionString)
        {
        }
    }

    public class UserStore<TUser> : Microsoft.AspNet.Identity.IUserStore<TUser> where TUser : IdentityUser
    {
        public UserStore(DbContext context)
        {
            Context = context;
        }

        public DbContext Context { get; private set; }
    }
}

namespace Microsoft.AspNet.Identity.Owin
{
    // The namespace is imported by the templates; nothing in it is called.
    public enum SignInStatus { Success, LockedOut, RequiresVerification, Failure }
}

namespace Owin
{
    // The namespace is imported by Models/UserManager.cs; nothing in it is called.
    public interface IAppBuilder
    {
    }
}

namespace Microsoft.Owin
{
    public interface IOwinContext
    {
        Microsoft.Owin.Security.IAuthenticationManager Authentication { get; }
    }
}

namespace Microsoft.Owin.Security
{
    public interface IAuthenticationManager
    {
        void SignOut(params string[] authenticationTypes);
    }

    class SessionAuthenticationManager : IAuthenticationManager, Microsoft.Owin.IOwinContext
    {
        public IAuthenticationManager Authentication { get { return this; } }

        // No OWIN sign-in cookie is ever issued, so there is nothing to remove.
        public void SignOut(params string[] authenticationTypes)
        {
        }
    }
}

namespace System.Web
{
    public static class HttpContextExtensions
    {
        public static Microsoft.Owin.IOwinContext GetOwinContext(this HttpContext context)
        {
            return new Microsoft.Owin.Security.SessionAuthenticationManager();
        }
    }
}

namespace Microsoft.AspNet.FriendlyUrls
{
    // The namespace is imported by the masters; nothing in it is called.
    public static class FriendlyUrl
    {
    }
}

namespace Microsoft.AspNet.FriendlyUrls.Resolvers
{
    public static class WebFormsFriendlyUrlResolver
    {
        // No mobile views are served.
        public static bool IsMobileView(HttpContextBase httpContext)
        {
            return false;
        }
    }
}
