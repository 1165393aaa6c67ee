/*
 * Stores a licence as a numeric Key and a Code string.
 */
namespace WC.Data.Entities
{
    public class AppLicense
    {
        public int Id { get; set; }
        public long Key { get; set; }
        public string Code { get; set; }
    }
}
