/*
 * Title and description per Id for the llms.txt generator; the caller supplies the Id.
 */
namespace WC.Data.Entities
{
    public class GeneratorLLMS
    {
        public int Id { get; set; }
        public string? Title { get; set; }
        public string? Description { get; set; }
    }
}
