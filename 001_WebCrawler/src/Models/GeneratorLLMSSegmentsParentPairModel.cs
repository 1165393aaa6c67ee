namespace WebCrawler.Models
{
  /// <summary>
  /// Pairs a segment hash sequence with the tree node already found for it, used to attach child
  /// items.
  /// </summary>
  public class GeneratorLLMSSegmentsParentPairModel
  {
    public int[] Segments { get; set; }
    public GeneratorLLMSItemModel Parent { get; set; }
  }
}
