namespace fenveVan.Models
{
    /// <summary>
    /// On construction Disabled is false and Name is null.
    /// </summary>
    public class SelectListGroup
    {
        // Summary:
        //     Gets or sets a value indicating whether this group and all its items are disabled.
        public bool Disabled { get; set; }
        //
        // Summary:
        //     Gets or sets the name of the group.
        public string Name { get; set; }
    }
}
