/*
 * Name and id string pair whose ToString returns the name, so Pickers listing NameId items show
 * names while code reads id.
 */
namespace fenveVan
{
    public class NameId
    {
        public string name { get; set; }
        public string id { get; set; }

        public NameId(string name, string id)
        {
            this.name = name;
            this.id = id;
        }

        public override string ToString()
        {
            return name;
        }
    }
}
