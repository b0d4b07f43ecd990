/*
 * Order history shapes: GetOrdersModel lists order summaries, and GetOrderByIdModel holds one
 * order's line items and totals. Each constructor creates its list, so Orders and Items start
 * empty rather than null. Money values are carried as strings, while dates are DateTime.
 */
using System;
using System.Collections.Generic;

namespace fenveVan.Models
{
    public class GetOrdersModel
    {
        public GetOrdersModel()
        {
            Orders = new List<OrderDetailsModel>();
        }
        public IList<OrderDetailsModel> Orders { get; set; }

        /// <summary>
        /// Nested, so outside code names it GetOrdersModel.OrderDetailsModel.
        /// </summary>
        public class OrderDetailsModel : BaseNopEntityModel
        {
            public string CustomOrderNumber { get; set; }
            public string OrderStatus { get; set; }
            public DateTime CreatedOn { get; set; }
            public string OrderTotal { get; set; }
        }
    }

    public class GetOrderByIdModel : BaseNopEntityModel
    {
        public GetOrderByIdModel()
        {
            Items = new List<OrderItemModel>();
        }
        public string CustomOrderNumber { get; set; }
        public string OrderStatus { get; set; }
        public DateTime CreatedOn { get; set; }
        public IList<OrderItemModel> Items { get; set; }
        public string OrderSubtotal { get; set; }
        public string OrderTotalDiscount { get; set; }
        public string OrderTotal { get; set; }

        /// <summary>
        /// Each line keeps Quantity as an int but UnitPrice and SubTotal as strings.
        /// </summary>
        public class OrderItemModel : BaseNopEntityModel
        {
            public string ProductName { get; set; }
            public string AttributeInfo { get; set; }
            public string UnitPrice { get; set; }
            public int Quantity { get; set; }
            public string SubTotal { get; set; }
        }
    }
}
