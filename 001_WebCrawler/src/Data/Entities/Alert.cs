/*
 * Stores an alert code with its count; Id and Code form the key.
 */
namespace WC.Data.Entities
{
    public class Alert
    {
        public int Id { get; set; }
        public int Code { get; set; }
        public int Count { get; set; }
    }
}
