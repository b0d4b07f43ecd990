/*
 * Category record and list wrappers: HomePageCategories and CategoryList both hold a list named
 * value that starts empty, and getCategory carries a parentId.
 */
using System.Collections.Generic;

namespace fenveVan.Models
{
    /// <summary>
    /// CategoryCell binds to Name and ImageUrl by string, so renaming those breaks its display.
    /// </summary>
    public class Category : BaseNopEntityModel
    {
        public string Name { get; set; }
        public string ImageUrl { get; set; }
        public string FullSizeImageUrl { get; set; }
        public bool HasChildren { get; set; }
        public bool IsPlaceHolder { get; set; }
    }

    public class HomePageCategories
    {
        public HomePageCategories()
        {
            value = new List<Category>();
        }
        public List<Category> value { get; set; }
    }

    public class CategoryList
    {
        public CategoryList()
        {
            value = new List<Category>();
        }
        public List<Category> value { get; set; }
    }

    public class getCategory
    {
        public int parentId { get; set; }
    }
}
