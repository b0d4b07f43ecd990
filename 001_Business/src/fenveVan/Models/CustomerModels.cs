/*
 * Account request and response shapes: profile info for viewing and editing, login credentials,
 * password change and password recovery.
 */
namespace fenveVan.Models
{
    public class CustomerInfoModel
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
    }

    public class CustomerInfoEditModel
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
    }

    public class LoginModel
    {
        public string Login { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Nests the three password fields in a PasswordModel under the property password, created by
    /// the constructor so it starts non-null.
    /// </summary>
    public class ChangePasswordModel
    {
        public ChangePasswordModel()
        {
            password = new PasswordModel();
        }
        public PasswordModel password { get; set; }
    }

    public class PasswordModel
    {
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
        public string ConfirmNewPassword { get; set; }
    }

    public class PasswordRecoveryModel
    {
        /// <summary>
        /// Lower-case email, unlike the Email properties elsewhere in this file.
        /// </summary>
        public string email { get; set; }
    }
}
