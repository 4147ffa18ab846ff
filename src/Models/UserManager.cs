using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Owin;
using System.Web;

namespace edicenter.Models
{
    // Configure the UserManager which is used in this application.
    public class UserManager : UserManager<ApplicationUser>
    {
        /// <summary>
        /// Each instance builds a new UserStore over a new ApplicationDbContext, so managers share
        /// no context.
        /// </summary>
        public UserManager()
            : base(new UserStore<ApplicationUser>(new ApplicationDbContext()))
        {
        }
    }
}
