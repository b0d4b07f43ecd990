/*
 * Carries product search criteria (paging, categories, specification filters, manufacturer, tag,
 * keywords, sort order) shaped for Newtonsoft JSON, where each collection and enum travels with a
 * companion OData type string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace fenveVan.Models
{
    public class SearchModel
    {
        /// <summary>
        /// Sets empty lists, Position ordering and fixed OData type names, so a fresh instance
        /// serializes with its type annotations already filled in.
        /// </summary>
        public SearchModel() {
            CategoryIds = new List<int>();
            FilteredSpecIds = new List<int>();
            OrderBy = ProductSortingEnum.Position;
            CategoryIdsType = "#Collection(Int32)";
            FilteredSpecIdsType = "#Collection(Int32)";
            OrderByType = "#Nop.Core.Domain.Catalog.ProductSortingEnum";
            ODataType = "#Nop.Plugin.Misc.Mobile.Models.SearchModel";
        }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        [JsonProperty("CategoryIds@odata.type")]  
        public string CategoryIdsType { get; set; }
        public IList<int> CategoryIds { get; set; }
        [JsonProperty("FilteredSpecIds@odata.type")]  
        public string FilteredSpecIdsType { get; set; }
        public IList<int> FilteredSpecIds { get; set; }
        public int ManufacturerId { get; set; }
        public bool MarkedAsNewOnly { get; set; }
        /// <summary>
        /// Nullable, so null can be sent apart from true or false.
        /// </summary>
        public bool? FeaturedProducts { get; set; }
        public int ProductTagId { get; set; }
        public string Keywords { get; set; }
        public bool SearchDescriptions { get; set; }
        [JsonProperty("OrderBy@odata.type")]  
        public string OrderByType { get; set; }
        /// <summary>
        /// StringEnumConverter writes OrderBy by member name, such as Position, instead of its
        /// number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ProductSortingEnum OrderBy { get; set; }
        [JsonProperty("@odata.type")]
        public string ODataType { get; set; }
    }
}
