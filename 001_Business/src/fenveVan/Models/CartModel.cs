/*
 * Data model for a cart request: CartModel wraps one AddProductToCartModel, whose list of
 * key/value form entries is serialized by Newtonsoft.Json together with a fixed type annotation
 * string.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace fenveVan.Models
{
    public class CartModel
    {
        public CartModel()
        {
            cart = new AddProductToCartModel();
        }
        public AddProductToCartModel cart { get; set; }
    }
    public class AddProductToCartModel
    {
        public AddProductToCartModel()
        {
            Form = new List<DictionaryForm>();
            // The annotation text is sent exactly as written here whenever the model is
            // serialized.
            FormType = "#Collecion(Nop.Plugin.Misc.Mobile.Models.DictionaryForm)";
        }
        public string ProductId { get; set; }
        public int ShoppingCartTypeId { get; set; }
        public IList<DictionaryForm> Form { get; set; }
        [JsonProperty("Form@odata.type")]
        public string FormType { get; set; }
    }
    public class DictionaryForm
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
