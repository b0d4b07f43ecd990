/*
 * Facebook sign-in: FacebookModel wraps the profile fields under a facebook property that starts
 * non-null, and FacebookLoginAuth reports success, a token and error text.
 */
namespace fenveVan.Models
{
    public class FacebookModel
    {
        public FacebookModel()
        {
            facebook = new FacebookLoginModel();
        }
        public FacebookLoginModel facebook { get; set; }
    }

    public class FacebookLoginModel
    {
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FacebookId { get; set; }
    }

    /// <summary>
    /// Errors is one string, not a list.
    /// </summary>
    public class FacebookLoginAuth
    {
        public bool SuccessLogin { get; set; }
        public string Token { get; set; }
        public string Errors { get; set; }
    }
}
