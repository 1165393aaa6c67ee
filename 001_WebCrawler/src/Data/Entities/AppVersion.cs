/*
 * A row with only an integer Id, kept in the project database's AppVersion set.
 */
namespace WC.Data.Entities
{
    public class AppVersion
    {
        public int Id { get; set; }
    }
}
