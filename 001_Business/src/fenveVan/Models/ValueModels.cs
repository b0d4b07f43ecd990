/*
 * Single-value wrappers: a status code with a string, and boolean or string payloads held in a
 * property named value.
 */
namespace fenveVan.Models
{
    public class GetValueModel
    {
        public int Status { get; set; }
        public string Value { get; set; }
    }

    public class BooleanModel
    {
        public bool value { get; set; }
    }

    public class AllowFacebookLoginModel
    {
        public bool value { get; set; }
    }

    public class CookieModel
    {
        public string value { get; set; }
    }

    public class GetWorkingLanguageModel
    {
        public string value { get; set; }
    }
}
