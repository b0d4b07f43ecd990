/*
 * Vendor navigation data: a list of brief vendor entries, each with Name and SeName on top of the
 * base entity model, plus a total count.
 */
using System.Collections.Generic;

namespace fenveVan.Models
{
    public  class VendorNavigationModel
    {
        /// <summary>
        /// Vendors starts empty; TotalVendors is set separately and nothing here ties it to
        /// Vendors.Count.
        /// </summary>
        public VendorNavigationModel()
        {
            Vendors = new List<VendorBriefInfoModel>();
        }

        public IList<VendorBriefInfoModel> Vendors { get; set; }
        public int TotalVendors { get; set; }
    }

    public  class VendorBriefInfoModel : BaseNopEntityModel
    {
        public string Name { get; set; }
        public string SeName { get; set; }
    }
}
