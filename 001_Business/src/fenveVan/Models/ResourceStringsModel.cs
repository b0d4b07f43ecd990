/*
 * Holds name-value resource string pairs, collected in a list under value that starts empty on
 * each new instance.
 */
using System.Collections.Generic;

namespace fenveVan.Models
{
    public class ResourceString
    { 
        public string Name { get; set; }
        public string Value { get; set; }
    }
    public class ResourceStringsModel
    {
        public ResourceStringsModel() {
            value = new List<ResourceString>();
        }
        public List<ResourceString> value { get; set; }
    }   
}
