/*
 * A string key-value setting; Key is the primary key and Value may be null.
 */
namespace WC.Data.Entities
{
    public class Setting
    {
        public string Key { get; set; }
        public string? Value { get; set; }
    }
}
