/*
 * Data holder with two string properties, odatacontext and value.
 */
namespace fenveVan{
	public class ErrorRoot
	{
		public string odatacontext { get; set; }
		public string value { get; set; }
	}
}
