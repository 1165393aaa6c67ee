/*
 * A project entry of the app database: Guid Id, name and optional icon bytes.
 */
namespace WC.Data.Entities
{
    public class Project
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public byte[]? Icon { get; set; }
    }
}
