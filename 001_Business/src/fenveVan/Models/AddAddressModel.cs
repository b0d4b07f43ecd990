/*
 * Wraps an AddressModel two levels deep, and each constructor creates its child, so a new instance
 * never starts with a null address.
 */
namespace fenveVan.Models
{
    public class AddAddressModel
    {
        public AddAddressModel()
        {
            address = new AddAddressModel2();
        }
        public AddAddressModel2 address { get; set; }
    }
    public class AddAddressModel2
    {
        public AddAddressModel2()
        {
            Address = new AddressModel();
        }
        public AddressModel Address { get; set; }
    }
}
