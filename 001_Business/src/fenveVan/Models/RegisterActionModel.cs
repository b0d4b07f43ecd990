/*
 * Wraps a RegisterModel under a register property, created empty by the constructor.
 */
namespace fenveVan.Models
{
    public class RegisterActionModel
    {
        public RegisterActionModel() {
            register = new RegisterModel();
        }
        public RegisterModel register { get; set; } 
    }

}
