/*
 * Registration input and result: RegisterModel holds the form values with Enabled switches for
 * optional parts, and AfterRegistrationModel reports success, the registration mode, a token and
 * errors.
 */
using System.Collections.Generic;

namespace fenveVan.Models
{
    public class RegisterModel
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }

        public bool GenderEnabled { get; set; }
        // "M" or "F"
        public string Gender { get; set; }

        public bool DateOfBirthEnabled { get; set; }
        /// <summary>
        /// Day, month and year are separate nullable ints, so each may be absent independently.
        /// </summary>
        public int? DateOfBirthDay { get; set; }
        public int? DateOfBirthMonth { get; set; }
        public int? DateOfBirthYear { get; set; }

        public bool CompanyEnabled { get; set; }
        public string Company { get; set; }

        public bool PhoneEnabled { get; set; }
        public string Phone { get; set; }

        public bool NewsletterEnabled { get; set; }
        public bool Newsletter { get; set; }
    }

    public class AfterRegistrationModel
    {
        public AfterRegistrationModel()
        {
            // Starts Errors as an empty list, so callers can read it without a null check.
            Errors = new List<string>();
        }
        public bool Success { get; set; }
        public UserRegistrationType RegistrationType { get; set; }
        public string Token { get; set; }
        public IList<string> Errors { get; set; }
    }
}
