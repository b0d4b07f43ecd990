/*
 * Manufacturer shapes in two forms, each with a list wrapper named value whose list starts empty.
 * ManufacturerModel carries a full-size image and a placeholder flag, the mobile form a single
 * image URL.
 */
using System.Collections.Generic;

namespace fenveVan.Models
{
    public class ManufacturerModel
    {
        /// <summary>
        /// A string Id, unlike ManufacturerMobileModel, which inherits an int Id from
        /// BaseNopEntityModel.
        /// </summary>
        public string Id { get; set; }
        public string Name { get; set; }
        public string FullSizeImageUrl { get; set; }
        public bool IsPlaceHolder { get; set; }
    }

    public class HomepageManufacturers
    {
        public HomepageManufacturers()
        {
            value = new List<ManufacturerModel>();
        }
        public List<ManufacturerModel> value { get; set; }
    }

    public class ManufacturerMobileModel : BaseNopEntityModel
    {
        public string Name { get; set; }
        public string ImageUrl { get; set; }
    }

    public class ManufacturerMobileModelList
    {
        public ManufacturerMobileModelList()
        {
            value = new List<ManufacturerMobileModel>();
        }
        public List<ManufacturerMobileModel> value { get; set; }
    }
}
